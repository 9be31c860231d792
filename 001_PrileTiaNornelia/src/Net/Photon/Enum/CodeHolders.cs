/*
 * Gives each client request code a second name under one of several static holder classes, so
 * operations can name a code through whichever holder they use. Every member is a const of type
 * ClientRequestCode set to an enum member, not to a number, so it carries exactly that member's
 * value and compares equal to it. Renumbering a ClientRequestCode member moves its alias with it
 * on the next build. The holders share no state and call nothing.
 */
namespace PrileTia.Nornelia.Net.Photon.Enum
{
    // Request codes under the holder names the operations use.
    public static class ClientMessageCode
    {
        /// <summary>
        /// Names here drop the Request suffix of the enum member: BuyHero is BuyHeroRequest.
        /// </summary>
        public const ClientRequestCode BuyHero = ClientRequestCode.BuyHeroRequest;
        public const ClientRequestCode BuyHeroSkin = ClientRequestCode.BuyHeroSkinRequest;
        public const ClientRequestCode BuyPortrait = ClientRequestCode.BuyPortraitRequest;
        public const ClientRequestCode ChangeHeroSkin = ClientRequestCode.ChangeHeroSkinRequest;
        public const ClientRequestCode ChangeUserPortrait = ClientRequestCode.ChangeUserPortraitRequest;
        public const ClientRequestCode AddBattleReward = ClientRequestCode.AddBattleRewardRequest;
        public const ClientRequestCode ChangeAvatar = ClientRequestCode.ChangeAvatarRequest;
        public const ClientRequestCode BossFight = ClientRequestCode.BossFightRequest;
        public const ClientRequestCode ChangeNickName = ClientRequestCode.ChangeNickNameRequest;
        public const ClientRequestCode ChangeLanguage = ClientRequestCode.ChangeLanguageRequest;
    }

    /// <summary>
    /// Its one code is named in upper case with a CR_ prefix: CR_ACCEPTMATCH is AcceptMatchRequest.
    /// </summary>
    public static class ClientRequest
    {
        public const ClientRequestCode CR_ACCEPTMATCH = ClientRequestCode.AcceptMatchRequest;
    }

    public static class ClientRequestCodes
    {
        public const ClientRequestCode GetPlayerInfo = ClientRequestCode.GetPlayerInfoRequest;
        public const ClientRequestCode GetProfileInfo = ClientRequestCode.GetProfileInfoRequest;
        public const ClientRequestCode GetUnlockHeroCondition = ClientRequestCode.GetUnlockHeroConditionRequest;
        public const ClientRequestCode GiftItem = ClientRequestCode.GiftItemRequest;
        public const ClientRequestCode GetPVPRooms = ClientRequestCode.GetPVPRoomsRequest;
        public const ClientRequestCode GetMatchList = ClientRequestCode.GetMatchListRequest;
    }

    public static class ClientOpCode
    {
        public const ClientRequestCode SaveCompletedPVELevel = ClientRequestCode.SaveCompletedPVELevelRequest;
        /// <summary>
        /// RemoveDeck is RemoveHeroesDeckRequest; this alias drops Heroes, while
        /// RequestNumber.OverwriteHeroesDeck keeps it.
        /// </summary>
        public const ClientRequestCode RemoveDeck = ClientRequestCode.RemoveHeroesDeckRequest;
        public const ClientRequestCode SpinBattleReward = ClientRequestCode.SpinBattleRewardRequest;
        public const ClientRequestCode SendDonation = ClientRequestCode.SendDonationRequest;
        public const ClientRequestCode CreateTeam = ClientRequestCode.CreateTeamRequest;
        public const ClientRequestCode DisbandTeam = ClientRequestCode.DisbandTeamRequest;
        public const ClientRequestCode TeamMember = ClientRequestCode.TeamMemberRequest;
        public const ClientRequestCode GetTeamInfo = ClientRequestCode.GetTeamInfoRequest;
        public const ClientRequestCode GetTeamMemberInfo = ClientRequestCode.GetTeamMemberInfoRequest;
        public const ClientRequestCode GetTeamList = ClientRequestCode.GetTeamListRequest;
        public const ClientRequestCode GetTeamPendingList = ClientRequestCode.GetTeamPendingListRequest;
        public const ClientRequestCode SearchTeam = ClientRequestCode.SearchTeamRequest;
        public const ClientRequestCode GetRecommendedTeamList = ClientRequestCode.GetRecommendedTeamListRequest;
    }

    /// <summary>
    /// No ClientRequestCode member is aliased by two holders here, so each code has only one holder
    /// name to search for.
    /// </summary>
    public static class RequestNumber
    {
        public const ClientRequestCode ReceiveGift = ClientRequestCode.ReceiveGiftRequest;
        public const ClientRequestCode OverwriteHeroesDeck = ClientRequestCode.OverwriteHeroesDeckRequest;
    }

    public static class PhotonRequestCode
    {
        public const ClientRequestCode UpdateWishlist = ClientRequestCode.UpdateWishlistRequest;
    }
}

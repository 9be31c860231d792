namespace PrileTia.Nornelia.Net.Photon.Enum
{
    public enum ClientResponseCode : byte
    {
        /// <summary>
        /// Values are set out of order; an unassigned member takes the previous member's value plus
        /// one. BuyPortraitResponse is 13, DeclineMatchResponse 20, ChangeUserPortraitResponse 22,
        /// BattleJoinResponse 25 to BattleQuitResponse 28.
        /// </summary>
        RegisterResponse = 1,
        UnregisterResponse,
        FindMatchResponse,
        /// <summary>
        /// GetGameInfoResponse is 5 and GetPlayerInfoResponse 4, the same numbers as their request
        /// codes.
        /// </summary>
        GetGameInfoResponse = 5,
        GetPlayerInfoResponse = 4,
        GetHistoryRecordResponse = 6,
        GetProfileInfoResponse,
        /// <summary>
        /// Set to 33 and 32 to match the request codes, not the declaration order.
        /// </summary>
        GetLatestPriceHeroResponse = 33,
        GetLatestPriceItemResponse = 32,
        GetUnlockHeroConditionResponse = 8,
        UnlockHeroResponse = 9,
        SaveCompletedPVELevelResponse = 10,
        BuyHeroResponse = 11,
        BuyHeroSkinResponse = 12,
        BuyPortraitResponse,
        GiftItemResponse = 14,
        ReceiveGiftResponse = 15,
        UpdateWishlistResponse = 18,
        GetPVPRoomsResponse = 19,
        DeclineMatchResponse,
        /// <summary>
        /// ChangeAvatarResponse is 34, matching its request code.
        /// </summary>
        ChangeAvatarResponse = 34,
        ChangeHeroSkinResponse = 21,
        ChangeUserPortraitResponse,
        RemoveHeroesDeckResponse = 16,
        OverwriteHeroesDeckResponse = 17,
        AddBattleRewardResponse = 30,
        SpinBattleRewardResponse = 31,
        ClientGameRegisterResponse = 23,
        ClientUpdateTeamInfoResponse = 24,
        BattleJoinResponse,
        BattleReadyResponse,
        BattleSpawnResponse,
        BattleQuitResponse,
        FindTargetMatchResponse = 29,
        AcceptMatchResponse = 35,
        LeaveMatchMakingResponse = 36,
        CompleteTutorialResponse = 37,
        GetDonationRewardListResponse = 38,
        SendDonationResponse,
        GetDonationSummaryResponse = 40,
        GetMatchListResponse = 41,
        /// <summary>
        /// Named Respond but placed at 42 alongside the other responses.
        /// </summary>
        GetMatchSyncDataRespond = 42,
        BossFightResponse,
        PvPMatchResponse,
        ChangeNickNameResponse = 45,
        CreateTeamResponse,
        DisbandTeamResponse,
        UpdateTeamSettingResponse,
        TeamMemberResponse = 49,
        GetTeamInfoResponse,
        GetTeamMemberInfoResponse,
        GetTeamListResponse,
        GetTeamPendingListResponse,
        SearchTeamResponse = 54,
        GetRecommendedTeamListResponse,
        CreateClanResponse,
        DisbandClanResponse,
        ChangeClanSettingResponse,
        ClanMemberModResponse = 59,
        GetClanInfoResponse,
        GetClanMemberInfoResponse,
        GetClanListResponse,
        GetClanPendingListResponse,
        ExchangeClanMemberPointsResponse = 64,
        SearchClanResponse,
        GetRecommendedClanListResponse,
        LogPVEResponse = 67,
        ChangeLanguageResponse,
        CustomActionResponse,
        ClanChatCompletedResponse = 70,
        CanChatGlobalResponse,
        ChangeServerResponse
    }
}

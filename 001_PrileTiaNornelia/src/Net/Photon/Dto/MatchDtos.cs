using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Request
    public class RegisterRequest : BaseRequestMsg
    {
    }

    public class FindMatchRequest : BaseRequestMsg
    {
        public int RoomTypeId;
        public Deck Deck;
    }

    /// <summary>
    /// Matchmaking against one given opponent, as in a friend PVP.
    /// </summary>
    public class FindTargetMatchRequest : BaseRequestMsg
    {
        public int RoomTypeId;
        public Deck Deck;
        public long OpponentId;
    }

    public class AcceptMatchRequest : BaseRequestMsg
    {
        public long MatchId;
    }

    public class DeclineMatchRequest : BaseRequestMsg
    {
        public string GameServerHost;
        public long MatchId;
    }

    /// <summary>
    /// Sent to the game server to join the match the lobby found.
    /// </summary>
    public class ClientGameRegisterRequest : BaseRequestMsg
    {
        public long MatchId;
    }

    public class GetPVPRoomsRequest : BaseRequestMsg
    {
    }

    public class GetMatchListRequest : BaseRequestMsg
    {
        public int RoomTypeId;
    }

    /// <summary>
    /// Action: 0 lists the bosses, 1 starts a fight, 2 ends it with the damage dealt.
    /// </summary>
    public class BossFightRequest : BaseRequestMsg
    {
        public int Action;
        public int BossId;
        public int Damage;
        public int Duration;
        public Faction Faction;
    }
    #endregion

    #region Response
    public class RegisterResponse : BaseResponseMsg
    {
    }

    public class UnregisterResponse : BaseResponseMsg
    {
    }

    public class FindMatchResponse : BaseResponseMsg
    {
    }

    public class FindTargetMatchResponse : BaseResponseMsg
    {
    }

    public class AcceptMatchResponse : BaseResponseMsg
    {
    }

    public class ClientGameRegisterResponse : BaseResponseMsg
    {
        public int PlayerIndex;
        /// <summary>
        /// Indexed by player index.
        /// </summary>
        public List<Deck> PlayerDecks;
    }

    public class GetPVPRoomsResponse : BaseResponseMsg
    {
        public List<RoomEntry> RoomList;
    }

    public class GetMatchListResponse : BaseResponseMsg
    {
        public List<MatchInfo> MatchList;
    }

    public class BossFightResponse : BaseResponseMsg
    {
        public List<BossInfo> BossList;
        public int? ToDayTries;
    }
    #endregion

    #region Event
    /// <summary>
    /// A match was found: where to play it and who the opponent is.
    /// </summary>
    public class FindMatchEvent : BaseEventMsg
    {
        public string GameServerIP;
        public long MatchId;
        public long OpponentId;
        public string OpponentNickname;
        public string OpponentBattleTag;
        public int OpponentPortraitId;
        public int AvatarId;
        public int OpponentLevel;
        public int OpponentWins;
        public int OpponentLoses;
        public Deck OpponentDeck;
        public BossInfo BossInfo;
    }

    public class PvpAcceptEvent : BaseEventMsg
    {
    }

    public class PvpRejectEvent : BaseEventMsg
    {
    }
    #endregion
}

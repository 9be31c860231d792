/*
 * Requests and responses for a player's data: game inventory, money and ranking, profile and PVE
 * history, each response wrapping one Domain record. Two further requests record a completed PVE
 * stage and a finished tutorial.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Request
    /// <summary>
    /// UId -1 asks for the player's own record, here and in the three requests below.
    /// </summary>
    public class GameInfoRequest : BaseRequestMsg
    {
        public long UId;
    }

    public class PlayerInfoRequest : BaseRequestMsg
    {
        public long UId;
    }

    public class ProfileInfoRequest : BaseRequestMsg
    {
        public long UId;
    }

    public class HistoryRecordRequest : BaseRequestMsg
    {
        public long UId;
    }

    public class SaveCompletedPVELevelRequest : BaseRequestMsg
    {
        public Faction Faction;
        public int StageId;
        /// <summary>
        /// The same kind of star rating that HistoryRecord keeps per stage for the heaven and hell
        /// sides.
        /// </summary>
        public int StarRating;
    }

    public class CompleteTutorialRequest : BaseRequestMsg
    {
        public int CompletedTutorial;
    }
    #endregion

    #region Response
    public class GameInfoResponse : BaseResponseMsg
    {
        public GameInfo GameInfo;
    }

    public class PlayerInfoResponse : BaseResponseMsg
    {
        public PlayerInfo PlayerInfo;
    }

    public class ProfileInfoResponse : BaseResponseMsg
    {
        public ProfileInfo ProfileInfo;
    }

    public class HistoryRecordResponse : BaseResponseMsg
    {
        /// <summary>
        /// HistoryRecord's stage dictionaries are keyed by stage id as text.
        /// </summary>
        public HistoryRecord HistoryRecord;
    }

    public class SaveCompletedPVELevelResponse : BaseResponseMsg
    {
    }
    #endregion
}

/*
 * Request and response messages for assorted in-game actions: ending clan chat, logging a stage
 * result, changing language or server, sending a custom action, and asking whether global chat is
 * allowed. Every response here except CanChatGlobalResponse adds no fields of its own.
 * CanChatGlobalResponse returns a status code, an optional end date and violation counts.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using System;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    public class ClanChatCompletedRequest : BaseRequestMsg
    {
    }

    public class ClanChatCompletedResponse : BaseResponseMsg
    {
    }

    public class LogPVERequest : BaseRequestMsg
    {
        public int StageId;
        public BattleResult Result;
        public int Duration;
    }

    public class LogPVEResponse : BaseResponseMsg
    {
    }

    public class ChangeLanguageRequest : BaseRequestMsg
    {
        public string Language;
    }

    public class ChangeLanguageResponse : BaseResponseMsg
    {
    }

    public class CustomActionRequest : BaseRequestMsg
    {
        /// <summary>
        /// Both are plain strings, so their meaning and format are left entirely to whatever
        /// handles the action.
        /// </summary>
        public string Type;
        public string Data;
    }

    public class CustomActionResponse : BaseResponseMsg
    {
    }

    public class CanChatGlobalRequest : BaseRequestMsg
    {
    }

    public class CanChatGlobalResponse : BaseResponseMsg
    {
        public Int32 Status { get; set; }

        /// <summary>
        /// Nullable, so a response can carry a status with no end date.
        /// </summary>
        public DateTime? EndDate { get; set; }

        public Int32 Violations { get; set; }

        public Int32 TotalViolationsForPermanent { get; set; }
    }

    public class ChangeServerRequest : BaseRequestMsg
    {
        public string Server { get; set; }
    }

    public class ChangeServerResponse : BaseResponseMsg
    {
    }
}

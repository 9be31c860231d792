namespace PrileTia.Nornelia.Net.Photon.Dto
{
    /// <summary>
    /// Base of every Photon request payload; also sent as itself when a request carries no data.
    /// </summary>
    public class BaseRequestMsg
    {
    }

    /// <summary>
    /// Base of every Photon response payload; the result travels as the operation's return code.
    /// </summary>
    public class BaseResponseMsg
    {
    }

    public class BaseEventMsg
    {
    }
}

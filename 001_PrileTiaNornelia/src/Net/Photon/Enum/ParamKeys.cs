namespace PrileTia.Nornelia.Net.Photon.Enum
{
    /// <summary>
    /// Parameter keys of a request, the same numbers as RequestKey.
    /// </summary>
    public enum ClientParams : byte
    {
        MESSAGE_ID = RequestKey.MessageId,
        TOKEN = RequestKey.Token,
        SERVER_TIME = RequestKey.Timestamp,
        PAYLOAD = RequestKey.Payload,
        PAYLOAD_TYPE = RequestKey.PayloadType
    }

    /// <summary>
    /// Parameter keys of a response or an event. IS_STRING = 1 marks a payload passed as it is
    /// instead of as JSON.
    /// </summary>
    public enum PhotonParams : byte
    {
        PAYLOAD = ResponseKey.Payload,
        IS_STRING = 5
    }
}

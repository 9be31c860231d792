/*
 * Byte keys for request fields, from MessageId (0) to PayloadType (4).
 */
namespace PrileTia.Nornelia.Net.Photon.Enum
{
    public enum RequestKey : byte
    {
        MessageId,
        Token,
        Timestamp,
        Payload,
        PayloadType
    }
}

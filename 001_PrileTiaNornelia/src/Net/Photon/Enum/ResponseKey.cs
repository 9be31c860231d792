/*
 * Byte keys for response fields; 1 is skipped, so Timestamp to PayloadType are 2 to 4, matching
 * RequestKey.
 */
namespace PrileTia.Nornelia.Net.Photon.Enum
{
    public enum ResponseKey : byte
    {
        MessageId,
        Timestamp = 2,
        Payload,
        PayloadType
    }
}

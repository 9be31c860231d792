/*
 * Byte keys for event fields: Timestamp, Payload and PayloadType as 0 to 2.
 */
namespace PrileTia.Nornelia.Net.Photon.Enum
{
    public enum EventKey : byte
    {
        Timestamp,
        Payload,
        PayloadType
    }
}

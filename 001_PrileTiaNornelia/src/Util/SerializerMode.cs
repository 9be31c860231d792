/*
 * Direction of a serializer pass: Read (0) or Write (1).
 */
namespace PrileTia.Nornelia.Util
{
    public enum SerializerMode
    {
        Read,
        Write
    }
}

/*
 * Plain data holders that pair a Photon event or response code with an untyped payload; operations
 * check the code and forward the payload.
 */
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    public class PhotonEvent
    {
        public PhotonEvent() { }

        public ClientEventCode EventCode { get; set; }
        public object Payload { get; set; }
    }

    public class PhotonResponse
    {
        public PhotonResponse() { }

        public ClientResponseCode ResponseCode { get; set; }
        public object Payload { get; set; }
    }
}

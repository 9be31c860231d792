/*
 * Subclasses PhotonPeer so SendRequest can wrap OpCustom, sending an operation code and byte-keyed
 * parameters on channel 0 with the given reliability and encryption flags.
 */
using ExitGames.Client.Photon;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Net.Photon
{
    public class NormalPeer : PhotonPeer
    {
        public NormalPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
            : base(listener, protocolType)
        { }

        public bool SendRequest(byte command, Dictionary<byte, object> payload, bool reliable, bool encrypted)
        {
            return OpCustom(command, payload, reliable, 0, encrypted);
        }
    }
}

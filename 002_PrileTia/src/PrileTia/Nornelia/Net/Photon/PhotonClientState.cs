namespace PrileTia.Nornelia.Net.Photon
{
    /// <summary>
    /// Connection state of PhotonClient's peer.
    /// </summary>
    public enum PhotonClientState
    {
        OFFLINE,
        CONNECTING,
        CONNECTED
    }
}

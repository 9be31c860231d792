using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net
{
    /// <summary>
    /// Receives the result of a server call and its payload (null when there is none).
    /// </summary>
    public delegate void ServerCallback(ServerResult result, object obj);
}

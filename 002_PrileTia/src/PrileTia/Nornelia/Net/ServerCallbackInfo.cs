/*
 * Holds a server callback together with a server result and a parameter object.
 */
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net {
	public class ServerCallbackInfo {
		public ServerCallbackInfo () { }
		public ServerCallback Callback { get; set; }
		public ServerResult Result { get; set; }
		public object Params { get; set; }
	}
}

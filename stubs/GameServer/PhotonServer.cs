// Stand-in for the game's servers: the Photon lobby ("Lobby") and game server ("Game") over the Photon stand-in's wire codec, with a table from op code to handler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;
using Frame = ExitGames.Client.Photon.PhotonStandInWire.Frame;
using Wire = ExitGames.Client.Photon.PhotonStandInWire;

namespace GameServer
{
	internal class Peer
	{
		public TcpClient Tcp;
		public Stream Stream;
		public string App;
		public long UId;

		public void Send(Frame f)
		{
			try { lock (this) Wire.WriteFrame(Stream, f); }
			catch (Exception) { Tcp.Close(); }
		}
	}

	/// <summary>One request in progress: who sent it, and the events to push once its response is out.</summary>
	internal class Call
	{
		public Peer Peer;
		public Account Me;
		public readonly List<KeyValuePair<long, Frame>> Events = new List<KeyValuePair<long, Frame>>();

		/// <summary>Tells the account's clients that one data set changed (InvalidateUserDataEvent, one flag each).</summary>
		public void Invalidate(Account a, params UpdateDataType[] types)
		{
			foreach (UpdateDataType t in types)
				Event(a, ClientEventCode.INVALIDATE_USER_DATA, new InvalidateUserDataEvent { UpdateDataType = t });
		}

		public void Event(Account a, ClientEventCode code, BaseEventMsg payload)
		{
			Events.Add(new KeyValuePair<long, Frame>(a.UId, PhotonServer.Json(code, payload)));
		}
	}

	internal partial class PhotonServer
	{
		delegate object Handler(Call call, string json, out ServerResult result);

		readonly GameServerStandIn _server;
		readonly Dictionary<byte, Handler> _handlers = new Dictionary<byte, Handler>();
		readonly List<Peer> _peers = new List<Peer>();
		TcpListener _listener;

		public PhotonServer(GameServerStandIn server)
		{
			_server = server;
			RegisterAccountHandlers();
			RegisterShopHandlers();
			RegisterSocialHandlers();
			RegisterMatchHandlers();
		}

		GameServerStandIn Server { get { return _server; } }

		/// <summary>A handler fills the response DTO (always sent, failures included) and returns the result code.</summary>
		void On<TReq, TResp>(ClientRequestCode code, Func<Call, TReq, TResp, ServerResult> fn) where TReq : new() where TResp : new()
		{
			_handlers[(byte)code] = (Call call, string json, out ServerResult result) =>
			{
				TResp resp = new TResp();
				TReq req = (json == null ? default(TReq) : JsonConvert.DeserializeObject<TReq>(json)) ?? new TReq();
				result = call.Me == null ? ServerResult.INVALID_TOKEN : fn(call, req, resp);
				return resp;
			};
		}

		/// <summary>For codes the client's response map lacks: the payload goes as a plain string flagged IS_STRING.</summary>
		void OnString(ClientRequestCode code, Func<Call, ServerResult> fn)
		{
			_handlers[(byte)code] = (Call call, string json, out ServerResult result) =>
			{
				result = call.Me == null ? ServerResult.INVALID_TOKEN : fn(call);
				return string.Empty;
			};
		}

		public int Start(int port)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			Thread t = new Thread(Accept) { IsBackground = true };
			t.Start();
			return ((IPEndPoint)_listener.LocalEndpoint).Port;
		}

		public void Stop()
		{
			_listener.Stop();
			lock (_peers)
				foreach (Peer p in _peers) p.Tcp.Close();
		}

		void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient tcp = _listener.AcceptTcpClient();
					tcp.NoDelay = true;
					Peer peer = new Peer { Tcp = tcp, Stream = tcp.GetStream() };
					Thread t = new Thread(() => Serve(peer)) { IsBackground = true };
					t.Start();
				}
			}
			catch (Exception) { }
		}

		void Serve(Peer peer)
		{
			try
			{
				Frame connect = Wire.ReadFrame(peer.Stream);
				if (connect == null || connect.Kind != Wire.Kind.Connect) return;
				peer.App = connect.Text;
				lock (_peers) _peers.Add(peer);
				peer.Send(connect);
				Frame f;
				while ((f = Wire.ReadFrame(peer.Stream)) != null)
					if (f.Kind == Wire.Kind.Request) Dispatch(peer, f);
			}
			catch (Exception) { }
			finally
			{
				lock (_peers) _peers.Remove(peer);
				peer.Tcp.Close();
				Gone(peer);
			}
		}

		void Dispatch(Peer peer, Frame f)
		{
			Dictionary<byte, object> p = f.Parameters ?? new Dictionary<byte, object>();
			object token, payload, result = null;
			Dictionary<byte, object> reply;
			p.TryGetValue((byte)ClientParams.TOKEN, out token);
			p.TryGetValue((byte)ClientParams.PAYLOAD, out payload);
			Call call = new Call { Peer = peer };
			ServerResult code = ServerResult.INVALID_OPCODE;
			lock (Server.Gate)
			{
				call.Me = Server.ByToken(token as string);
				Handler h;
				try
				{
					if (_handlers.TryGetValue(f.Code, out h)) result = h(call, payload as string, out code);
				}
				catch (Exception e)
				{
					code = ServerResult.UNKNOWN_ERROR;
					Server.Write("photon " + f.Code + " failed: " + e);
				}
				reply = result is string || result == null
					? new Dictionary<byte, object> { { (byte)PhotonParams.IS_STRING, 1 }, { (byte)PhotonParams.PAYLOAD, result ?? string.Empty } }
					: new Dictionary<byte, object> { { (byte)PhotonParams.PAYLOAD, JsonConvert.SerializeObject(result) } };
			}
			Server.Write(string.Format("photon {0} {1} -> {2} ({3})", peer.App, f.Code, (int)code, code) + " " + (call.Me == null ? 0 : call.Me.UId));
			peer.Send(Wire.Response(f.Code, (short)code, null, reply));
			Flush(call);
		}

		public void Flush(Call call)
		{
			foreach (KeyValuePair<long, Frame> e in call.Events)
			{
				List<Peer> peers;
				lock (_peers) peers = _peers.FindAll(x => x.UId == e.Key);
				foreach (Peer p in peers) p.Send(e.Value);
			}
		}
	}
}

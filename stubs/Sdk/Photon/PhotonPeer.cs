// Stand-in for the Photon client SDK (ExitGames.Client.Photon): a peer that talks PhotonStandInWire over TCP to the game server stand-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// Connect, reads and status changes run on a background thread into a queue; Service() sends the
	/// queued operations and hands every queued response, event and status to the listener, in order,
	/// on the calling thread.
	/// </summary>
	public class PhotonPeer
	{
		class Connection
		{
			public TcpClient Client;
			public NetworkStream Stream;
			public volatile bool Open;
			public volatile bool Closed;
		}

		readonly IPhotonPeerListener _listener;
		readonly ConcurrentQueue<Action> _incoming = new ConcurrentQueue<Action>();
		readonly Queue<PhotonStandInWire.Frame> _outgoing = new Queue<PhotonStandInWire.Frame>();
		readonly Queue<long> _sentAt = new Queue<long>();
		Connection _connection;

		/// <summary>
		/// protocolType is ignored: this stub always connects over TCP (see Run), whereas the real
		/// peer uses UDP for ConnectionProtocol.Udp.
		/// </summary>
		public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
		{
			_listener = listener;
			DisconnectTimeout = 10000;
		}

		/// <summary>
		/// Stored but never read in this stub, so no TimeoutDisconnect is ever raised. The real
		/// peer disconnects after this many milliseconds without acknowledgement.
		/// </summary>
		public int DisconnectTimeout { get; set; }
		/// <summary>
		/// Set only from one response at a time: the milliseconds from Service writing the oldest
		/// request still waiting for a response until that response is dispatched. Nothing is
		/// averaged, unlike the real peer, where every reliable command adds a fraction to a
		/// running value.
		/// </summary>
		public int RoundTripTime { get; private set; }
		public string ServerAddress { get; private set; }

		public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
		{
			return PhotonStandInWire.RegisterType(customType, code, serializeMethod, constructor);
		}

		/// <summary>Starts connecting to "host:port"; the result arrives as StatusCode.Connect or ExceptionOnConnect.</summary>
		public bool Connect(string serverAddress, string applicationName)
		{
			if (_connection != null && !_connection.Closed)
				return false;
			ServerAddress = serverAddress;
			Action ignored;
			while (_incoming.TryDequeue(out ignored)) { }
			lock (_outgoing) { _outgoing.Clear(); _sentAt.Clear(); }
			Connection c = new Connection();
			_connection = c;
			Thread thread = new Thread(() => Run(c, serverAddress, applicationName ?? string.Empty));
			thread.IsBackground = true;
			thread.Start();
			return true;
		}

		void Run(Connection c, string address, string appName)
		{
			try
			{
				int colon = address.LastIndexOf(':');
				c.Client = new TcpClient();
				c.Client.NoDelay = true;
				c.Client.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
				c.Stream = c.Client.GetStream();
				PhotonStandInWire.WriteFrame(c.Stream, PhotonStandInWire.Connect(appName));
				PhotonStandInWire.Frame accepted = PhotonStandInWire.ReadFrame(c.Stream);
				if (accepted == null || accepted.Kind != PhotonStandInWire.Kind.Connect)
					throw new IOException("connection refused by server");
			}
			catch (Exception e)
			{
				Fail(c, StatusCode.ExceptionOnConnect, e);
				return;
			}
			c.Open = true;
			Enqueue(c, () => _listener.OnStatusChanged(StatusCode.Connect));
			try
			{
				PhotonStandInWire.Frame frame;
				while ((frame = PhotonStandInWire.ReadFrame(c.Stream)) != null)
				{
					PhotonStandInWire.Frame f = frame;
					switch (f.Kind)
					{
						case PhotonStandInWire.Kind.Response:
							Enqueue(c, () =>
							{
								MeasureRoundTrip();
								_listener.OnOperationResponse(new OperationResponse { OperationCode = f.Code, ReturnCode = f.ReturnCode, DebugMessage = f.Text, Parameters = f.Parameters ?? new Dictionary<byte, object>() });
							});
							break;
						case PhotonStandInWire.Kind.Event:
							Enqueue(c, () => _listener.OnEvent(new EventData { Code = f.Code, Parameters = f.Parameters ?? new Dictionary<byte, object>() }));
							break;
						case PhotonStandInWire.Kind.Disconnect:
							Fail(c, (StatusCode)f.ReturnCode, null);
							return;
					}
				}
				Fail(c, StatusCode.DisconnectByServer, null);
			}
			catch (Exception e)
			{
				Fail(c, StatusCode.ExceptionOnReceive, e);
			}
		}

		void MeasureRoundTrip()
		{
			lock (_outgoing)
			{
				if (_sentAt.Count > 0)
					RoundTripTime = (int)((Stopwatch.GetTimestamp() - _sentAt.Dequeue()) * 1000 / Stopwatch.Frequency);
			}
		}

		void Enqueue(Connection c, Action action)
		{
			if (!c.Closed)
				_incoming.Enqueue(action);
		}

		void Fail(Connection c, StatusCode status, Exception e)
		{
			if (c.Closed)
				return;
			if (e != null)
				Enqueue(c, () => _listener.DebugReturn(DebugLevel.ERROR, e.Message));
			Enqueue(c, () => _listener.OnStatusChanged(status));
			Close(c);
		}

		static void Close(Connection c)
		{
			c.Closed = true;
			c.Open = false;
			if (c.Client != null)
				c.Client.Close();
		}

		/// <summary>Encryption is not modelled: the status is reported at the next Service().</summary>
		public bool EstablishEncryption()
		{
			Connection c = _connection;
			if (c == null || !c.Open)
				return false;
			Enqueue(c, () => _listener.OnStatusChanged(StatusCode.EncryptionEstablished));
			return true;
		}

		/// <summary>Queues an operation for the next Service(); reliability, channel and encryption are not modelled.</summary>
		public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable, byte channelId, bool encrypt)
		{
			Connection c = _connection;
			if (c == null || !c.Open)
				return false;
			lock (_outgoing) _outgoing.Enqueue(PhotonStandInWire.Request(customOpCode, customOpParameters));
			return true;
		}

		public void Disconnect()
		{
			Connection c = _connection;
			if (c == null || c.Closed)
				return;
			Close(c);
			_incoming.Enqueue(() => _listener.OnStatusChanged(StatusCode.Disconnect));
		}

		public void Service()
		{
			Connection c = _connection;
			if (c != null && c.Open)
			{
				try
				{
					while (true)
					{
						PhotonStandInWire.Frame frame;
						lock (_outgoing)
						{
							if (_outgoing.Count == 0)
								break;
							frame = _outgoing.Dequeue();
							_sentAt.Enqueue(Stopwatch.GetTimestamp());
						}
						PhotonStandInWire.WriteFrame(c.Stream, frame);
					}
				}
				catch (Exception e)
				{
					Fail(c, StatusCode.Exception, e);
				}
			}
			Action action;
			while (_incoming.TryDequeue(out action))
				action();
		}
	}
}

// Stand-in for the MatriX XMPP library (Matrix.Xmpp.Client): an XMPP-like client that talks ChatStandInWire over TCP to the chat server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Matrix.Xmpp.Disco;
using Matrix.Xmpp.Muc.User;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Sasl;
using Packet = Matrix.ChatStandInWire.Packet;

namespace Matrix.Xmpp.Client
{
	public class Delay
	{
		public DateTime Stamp { get; set; }
	}

	public class Message
	{
		public MessageType Type { get; set; }
		public Jid From { get; set; }
		public Jid To { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public Delay Delay { get; set; }
		public Delay XDelay { get; set; }
	}

	public class Presence
	{
		public PresenceType Type { get; set; }
		public Jid From { get; set; }
		public MucUser MucUser { get; set; }
	}

	public class MessageEventArgs : Matrix.EventArgs
	{
		public Message Message { get; set; }
	}

	public class PresenceEventArgs : Matrix.EventArgs
	{
		public Presence Presence { get; set; }
	}

	public class IqEventArgs : Matrix.EventArgs
	{
	}

	/// <summary>
	/// Open() connects on a background thread, registers first when RegisterNewAccount is set, logs in,
	/// fetches the roster and sends the initial presence. Events are posted to the SynchronizationContext
	/// of the thread that created the client (Unity's main thread) or, without one, raised on the reader thread.
	/// </summary>
	public class XmppClient
	{
		class Connection
		{
			public TcpClient Tcp;
			public StreamWriter Writer;
			public bool Closed;
		}

		readonly SynchronizationContext _context = SynchronizationContext.Current;
		readonly object _sync = new object();
		Connection _connection;
		internal DiscoManager Disco;

		public bool RegisterNewAccount { get; set; }
		/// <summary>
		/// Ignored here, since Run always connects to Hostname and Port, whereas MatriX looks up
		/// the domain's SRV records when this is set.
		/// </summary>
		public bool ResolveSrvRecords { get; set; }
		public string XmppDomain { get; set; }
		public string Hostname { get; set; }
		public int Port { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }

		public event EventHandler<SaslEventArgs> OnAuthError;
		public event EventHandler<ExceptionEventArgs> OnError;
		public event EventHandler<Matrix.EventArgs> OnLogin;
		public event EventHandler<Matrix.EventArgs> OnClose;
		public event EventHandler<Matrix.EventArgs> OnRosterStart;
		public event EventHandler<RosterEventArgs> OnRosterItem;
		public event EventHandler<Matrix.EventArgs> OnRosterEnd;
		public event EventHandler<Matrix.EventArgs> OnRegister;
		public event EventHandler<IqEventArgs> OnRegisterError;
		public event EventHandler<Matrix.Xmpp.Register.RegisterEventArgs> OnRegisterInformation;
		public event EventHandler<MessageEventArgs> OnMessage;
		public event EventHandler<PresenceEventArgs> OnPresence;
		/// <summary>
		/// Both events carry the JSON packet line, not XML as they do in MatriX.
		/// </summary>
		public event EventHandler<TextEventArgs> OnSendXml;
		public event EventHandler<TextEventArgs> OnReceiveXml;

		internal void Raise(Action action)
		{
			if (_context != null)
				_context.Post(_ => action(), null);
			else
				action();
		}

		void Raise<T>(EventHandler<T> handler, T args)
		{
			Raise(() => { if (handler != null) handler(this, args); });
		}

		public void Open()
		{
			Connection c = new Connection();
			lock (_sync)
			{
				if (_connection != null)
					return;
				_connection = c;
			}
			string user = Username, password = Password;
			bool register = RegisterNewAccount;
			Thread thread = new Thread(() => Run(c, user, password, register));
			thread.IsBackground = true;
			thread.Start();
		}

		void Run(Connection c, string user, string password, bool register)
		{
			try
			{
				TcpClient tcp = new TcpClient();
				tcp.NoDelay = true;
				tcp.Connect(Hostname, Port);
				StreamReader reader = ChatStandInWire.CreateReader(tcp.GetStream());
				lock (_sync)
				{
					c.Tcp = tcp;
					c.Writer = ChatStandInWire.CreateWriter(tcp.GetStream());
					if (c.Closed)
					{
						tcp.Close();
						return;
					}
				}
				Send(c, new Packet { Kind = "open", To = XmppDomain });
				if (register)
				{
					// The Register object starts empty instead of holding the server's
					// registration form, and only the Username and Password that the handler sets
					// are sent.
					Matrix.Xmpp.Register.RegisterEventArgs info = new Matrix.Xmpp.Register.RegisterEventArgs { Register = new Matrix.Xmpp.Register.Register() };
					EventHandler<Matrix.Xmpp.Register.RegisterEventArgs> handler = OnRegisterInformation;
					Raise(() =>
					{
						if (handler != null) handler(this, info);
						Send(c, new Packet { Kind = "register", User = info.Register.Username, Password = info.Register.Password });
					});
				}
				else
					Send(c, new Packet { Kind = "login", User = user, Password = password });
				Packet p;
				while ((p = ChatStandInWire.Read(reader)) != null)
				{
					Raise(OnReceiveXml, new TextEventArgs(ChatStandInWire.Serialize(p)));
					Receive(c, p, user, password);
				}
				lock (_sync)
				{
					if (c.Closed)
						return;
					c.Closed = true;
					if (_connection == c)
						_connection = null;
				}
				c.Tcp.Close();
				Raise(OnClose, new Matrix.EventArgs());
			}
			catch (Exception e)
			{
				lock (_sync)
				{
					if (c.Closed)
						return;
				}
				Raise(OnError, new ExceptionEventArgs(e));
			}
		}

		void Receive(Connection c, Packet p, string user, string password)
		{
			switch (p.Kind)
			{
				case "register-ok":
					Raise(OnRegister, new Matrix.EventArgs());
					Send(c, new Packet { Kind = "login", User = user, Password = password });
					break;
				case "register-error":
					Raise(OnRegisterError, new IqEventArgs());
					break;
				case "login-ok":
					Raise(OnLogin, new Matrix.EventArgs());
					Send(c, new Packet { Kind = "roster" });
					Send(c, new Packet { Kind = "presence", Type = "available" });
					break;
				case "auth-error":
					// Every auth-error is reported as NotAuthorized, whereas MatriX passes on the
					// failure condition that the server gives.
					Raise(OnAuthError, new SaslEventArgs { Failure = new Failure { Condition = FailureCondition.NotAuthorized } });
					break;
				case "roster":
					Raise(OnRosterStart, new Matrix.EventArgs());
					if (p.Items != null)
						foreach (Packet item in p.Items)
							Raise(OnRosterItem, ToRosterEvent(item));
					Raise(OnRosterEnd, new Matrix.EventArgs());
					break;
				case "roster-item":
					Raise(OnRosterItem, ToRosterEvent(p));
					break;
				case "presence":
					Raise(OnPresence, new PresenceEventArgs { Presence = new Presence
					{
						Type = Parse<PresenceType>(p.Type),
						From = p.From,
						MucUser = p.Status != null ? new MucUser(p.Status) : null,
					} });
					break;
				case "message":
					Raise(OnMessage, new MessageEventArgs { Message = new Message
					{
						Type = Parse<MessageType>(p.Type),
						From = p.From,
						To = p.To,
						Subject = p.Subject,
						Body = p.Body,
						Delay = p.Stamp.HasValue ? new Delay { Stamp = p.Stamp.Value } : null,
					} });
					break;
				case "disco-items":
					List<Item> items = new List<Item>();
					if (p.Items != null)
						foreach (Packet item in p.Items)
							items.Add(new Item { Jid = item.Jid });
					DiscoManager disco = Disco;
					if (disco != null)
						disco.Result(new DiscoIqEventArgs { Items = new DiscoItems(items.ToArray()) });
					break;
			}
		}

		static RosterEventArgs ToRosterEvent(Packet item)
		{
			return new RosterEventArgs { RosterItem = new RosterItem { Jid = item.Jid, Name = item.Name, Ask = item.Ask ? Ask.Subscribe : Ask.None } };
		}

		internal static T Parse<T>(string name) where T : struct
		{
			T value;
			Enum.TryParse(name, true, out value);
			return value;
		}

		internal static string Name(object value)
		{
			return value.ToString().ToLowerInvariant();
		}

		void Send(Connection c, Packet p)
		{
			try
			{
				lock (_sync)
				{
					if (c.Closed || c.Writer == null)
						return;
					ChatStandInWire.Write(c.Writer, p);
				}
				Raise(OnSendXml, new TextEventArgs(ChatStandInWire.Serialize(p)));
			}
			catch (Exception e)
			{
				Raise(OnError, new ExceptionEventArgs(e));
			}
		}

		internal void Send(Packet p)
		{
			Connection c;
			lock (_sync) c = _connection;
			if (c != null)
				Send(c, p);
		}

		public void Send(Message message)
		{
			Send(new Packet { Kind = "message", Type = Name(message.Type), To = (string)message.To, Subject = message.Subject, Body = message.Body });
		}

		/// <summary>Ends the session; OnClose follows when a session was open.</summary>
		public void Close()
		{
			lock (_sync)
			{
				Connection c = _connection;
				_connection = null;
				if (c == null)
					return;
				c.Closed = true;
				try
				{
					if (c.Writer != null)
						ChatStandInWire.Write(c.Writer, new Packet { Kind = "close" });
				}
				catch (Exception)
				{
				}
				if (c.Tcp != null)
					c.Tcp.Close();
			}
			Raise(OnClose, new Matrix.EventArgs());
		}
	}

	public class RosterManager
	{
		readonly XmppClient _client;

		public RosterManager(XmppClient client) { _client = client; }

		public void Add(Jid jid, string name) { _client.Send(new Packet { Kind = "roster-add", Jid = (string)jid, Name = name }); }
		public void Remove(Jid jid) { _client.Send(new Packet { Kind = "roster-remove", Jid = (string)jid }); }
	}

	public class PresenceManager
	{
		readonly XmppClient _client;

		public PresenceManager(XmppClient client) { _client = client; }

		void Send(Jid to, PresenceType type, string reason = null, string nick = null)
		{
			_client.Send(new Packet { Kind = "presence", To = (string)to, Type = XmppClient.Name(type), Body = reason, Name = nick });
		}

		public void Subscribe(Jid to) { Send(to, PresenceType.Subscribe); }
		public void Subscribe(Jid to, string reason, string nickname) { Send(to, PresenceType.Subscribe, reason, nickname); }
		public void Unsubscribe(Jid to) { Send(to, PresenceType.Unsubscribe); }
		public void ApproveSubscriptionRequest(Jid to) { Send(to, PresenceType.Subscribed); }
		public void DenySubscriptionRequest(Jid to) { Send(to, PresenceType.Unsubscribed); }
	}

	public class MucManager
	{
		readonly XmppClient _client;

		public MucManager(XmppClient client) { _client = client; }

		public void EnterRoom(Jid room, string nickname, bool disableHistory)
		{
			_client.Send(new Packet { Kind = "enter-room", To = (string)room, Name = nickname, History = !disableHistory });
		}

		public void ExitRoom(Jid room, string nickname) { _client.Send(new Packet { Kind = "exit-room", To = (string)room, Name = nickname }); }
		public void RequestInstantRoom(Jid room) { _client.Send(new Packet { Kind = "instant-room", To = (string)room }); }
	}

	public class DiscoManager
	{
		readonly XmppClient _client;

		public DiscoManager(XmppClient client)
		{
			_client = client;
			client.Disco = this;
		}

		public event EventHandler<DiscoIqEventArgs> OnDiscoItemsResult;

		public void DiscoverItems(Jid to) { _client.Send(new Packet { Kind = "disco-items", To = (string)to }); }

		internal void Result(DiscoIqEventArgs args)
		{
			_client.Raise(() => { if (OnDiscoItemsResult != null) OnDiscoItemsResult(this, args); });
		}
	}
}

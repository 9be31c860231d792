// Stand-in for the game's servers: the chat server over the XMPP stand-in's line codec (accounts, rosters and presence subscriptions, offline messages, MUC rooms, disco items, announcements in the public rooms).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Matrix;
using PrileTia.Nornelia.Domain;
using Packet = Matrix.ChatStandInWire.Packet;

namespace GameServer
{
	internal class ChatServer
	{
		class Session
		{
			public TcpClient Tcp;
			public StreamWriter Writer;
			public string User, Domain = string.Empty;
			public bool Available;
		}

		class Item
		{
			public string Name;
			public bool To, From, Ask;
		}

		class Room
		{
			public readonly Dictionary<string, Session> Occupants = new Dictionary<string, Session>();
			public readonly List<Packet> History = new List<Packet>();
		}

		readonly GameServerStandIn _server;
		readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
		readonly Dictionary<string, Dictionary<string, Item>> _rosters = new Dictionary<string, Dictionary<string, Item>>();
		readonly Dictionary<string, HashSet<string>> _pendingIn = new Dictionary<string, HashSet<string>>();
		readonly Dictionary<string, List<Packet>> _offline = new Dictionary<string, List<Packet>>();
		readonly Dictionary<string, Session> _online = new Dictionary<string, Session>();
		readonly Dictionary<string, Room> _rooms = new Dictionary<string, Room>();
		TcpListener _listener;

		public ChatServer(GameServerStandIn server) { _server = server; }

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
			lock (_server.Gate)
				foreach (Session s in new List<Session>(_online.Values)) s.Tcp.Close();
		}

		void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient tcp = _listener.AcceptTcpClient();
					tcp.NoDelay = true;
					Thread t = new Thread(() => Serve(tcp)) { IsBackground = true };
					t.Start();
				}
			}
			catch (Exception) { }
		}

		void Serve(TcpClient tcp)
		{
			Session s = new Session { Tcp = tcp, Writer = ChatStandInWire.CreateWriter(tcp.GetStream()) };
			try
			{
				StreamReader reader = ChatStandInWire.CreateReader(tcp.GetStream());
				Packet p;
				while ((p = ChatStandInWire.Read(reader)) != null && p.Kind != "close")
					lock (_server.Gate) Handle(s, p);
			}
			catch (Exception) { }
			lock (_server.Gate) Leave(s);
			tcp.Close();
		}

		static void Send(Session s, Packet p)
		{
			try { lock (s) ChatStandInWire.Write(s.Writer, p); }
			catch (Exception) { s.Tcp.Close(); }
		}

		string Bare(string user, Session s) { return user + "@" + s.Domain; }

		Item It(string owner, string contact, bool create)
		{
			Dictionary<string, Item> roster;
			if (!_rosters.TryGetValue(owner, out roster)) _rosters[owner] = roster = new Dictionary<string, Item>();
			Item item;
			if (!roster.TryGetValue(contact, out item) && create) roster[contact] = item = new Item();
			return item;
		}

		HashSet<string> PendingIn(string user)
		{
			HashSet<string> set;
			if (!_pendingIn.TryGetValue(user, out set)) _pendingIn[user] = set = new HashSet<string>();
			return set;
		}

		Session Online(string user)
		{
			Session s;
			return user != null && _online.TryGetValue(user, out s) ? s : null;
		}

		void Presence(string to, string from, Session via, string type)
		{
			Session s = Online(to);
			if (s != null) Send(s, new Packet { Kind = "presence", From = Bare(from, via), Type = type });
		}

		void Handle(Session s, Packet p)
		{
			if (p.Kind == "open") { s.Domain = new Jid(p.To).Server ?? string.Empty; return; }
			if (p.Kind == "register")
			{
				bool ok = !string.IsNullOrEmpty(p.User) && !_passwords.ContainsKey(p.User);
				if (ok) _passwords[p.User] = p.Password;
				Send(s, new Packet { Kind = ok ? "register-ok" : "register-error" });
				return;
			}
			if (p.Kind == "login")
			{
				string password;
				if (p.User == null || !_passwords.TryGetValue(p.User, out password) || password != p.Password) { Send(s, new Packet { Kind = "auth-error" }); return; }
				Session old = Online(p.User);
				if (old != null && old != s) { Leave(old); old.Tcp.Close(); }
				s.User = p.User;
				_online[s.User] = s;
				Send(s, new Packet { Kind = "login-ok" });
				return;
			}
			if (s.User == null) return;
			Jid to = p.To == null ? null : new Jid(p.To);
			Dictionary<string, Item> roster;
			switch (p.Kind)
			{
				case "roster":
					List<Packet> items = new List<Packet>();
					if (_rosters.TryGetValue(s.User, out roster))
						foreach (KeyValuePair<string, Item> kv in roster) items.Add(new Packet { Jid = Bare(kv.Key, s), Name = kv.Value.Name, Ask = kv.Value.Ask && !kv.Value.To });
					Send(s, new Packet { Kind = "roster", Items = items });
					break;
				case "roster-add":
					Item added = It(s.User, new Jid(p.Jid).User, true);
					added.Name = p.Name;
					Send(s, new Packet { Kind = "roster-item", Jid = p.Jid, Name = p.Name, Ask = added.Ask && !added.To });
					break;
				case "roster-remove":
					string contact = new Jid(p.Jid).User;
					Subscription(s, contact, "unsubscribe");
					Subscription(s, contact, "unsubscribed");
					// The contact is dropped from the roster with no roster push back to the user,
					// unlike an RFC 6121 server, which confirms a removal with a push of
					// subscription remove.
					if (_rosters.TryGetValue(s.User, out roster)) roster.Remove(contact);
					break;
				case "presence":
					if (to == null) Availability(s, p.Type != "unavailable");
					else if (to.User != null && _passwords.ContainsKey(to.User) && to.User != s.User) Subscription(s, to.User, p.Type);
					break;
				case "message":
					if (to == null) break;
					Room room;
					if (p.Type == "groupchat")
					{
						string nick = null;
						if (!_rooms.TryGetValue(p.To, out room)) break;
						foreach (KeyValuePair<string, Session> o in room.Occupants) if (o.Value == s) nick = o.Key;
						if (nick == null) break;
						Packet m = new Packet { Kind = "message", Type = "groupchat", From = p.To + "/" + nick, Body = p.Body, Subject = p.Subject };
						foreach (Session o in room.Occupants.Values) Send(o, m);
						room.History.Add(new Packet { Kind = m.Kind, Type = m.Type, From = m.From, Body = m.Body, Stamp = DateTime.UtcNow });
						if (room.History.Count > 20) room.History.RemoveAt(0);
						break;
					}
					Packet msg = new Packet { Kind = "message", Type = p.Type, From = Bare(s.User, s), To = p.To, Subject = p.Subject, Body = p.Body };
					Session target = Online(to.User);
					if (target != null) Send(target, msg);
					else if (p.Type == "chat" && to.User != null && _passwords.ContainsKey(to.User))
					{
						msg.Stamp = DateTime.UtcNow;
						List<Packet> box;
						if (!_offline.TryGetValue(to.User, out box)) _offline[to.User] = box = new List<Packet>();
						box.Add(msg);
					}
					break;
				case "enter-room":
					// The room is usable at once, though the self-presence carries 201; a XEP-0045
					// room stays locked until its owner accepts a configuration.
					bool created = !_rooms.TryGetValue(to.ToString(), out room);
					if (created) _rooms[to.ToString()] = room = new Room();
					string name = p.Name ?? s.User;
					foreach (KeyValuePair<string, Session> o in room.Occupants)
					{
						Send(s, new Packet { Kind = "presence", From = p.To + "/" + o.Key, Type = "available" });
						Send(o.Value, new Packet { Kind = "presence", From = p.To + "/" + name, Type = "available" });
					}
					// A nick already in the room is handed to the newcomer, replacing the old
					// session without notice; a XEP-0045 room refuses such an entry with a
					// conflict error.
					room.Occupants[name] = s;
					Send(s, new Packet { Kind = "presence", From = p.To + "/" + name, Type = "available", Status = created ? new List<int> { 110, 201 } : new List<int> { 110 } });
					if (p.History)
						foreach (Packet h in room.History) Send(s, h);
					break;
				case "exit-room":
					if (_rooms.TryGetValue(p.To, out room)) ExitRoom(s, p.To, room);
					break;
				case "disco-items":
					List<Packet> rooms = new List<Packet>();
					foreach (string jid in _rooms.Keys)
						if (new Jid(jid).Server == to.Server) rooms.Add(new Packet { Jid = jid });
					Send(s, new Packet { Kind = "disco-items", From = p.To, Items = rooms });
					break;
			}
		}

		/// <summary>Presence subscriptions as a roster server keeps them: "to" = I see the contact, "from" = the contact sees me.</summary>
		void Subscription(Session s, string contact, string type)
		{
			string me = s.User;
			Item mine = It(me, contact, type == "subscribe" || type == "subscribed"), theirs = It(contact, me, false);
			switch (type)
			{
				case "subscribe":
					if (theirs != null && theirs.From)
					{
						if (!mine.To) { mine.To = true; mine.Ask = false; Presence(me, contact, s, "subscribed"); }
						break;
					}
					mine.Ask = true;
					PendingIn(contact).Add(me);
					Presence(contact, me, s, "subscribe");
					break;
				case "subscribed":
					if (!PendingIn(me).Remove(contact)) break;
					mine.From = true;
					theirs = It(contact, me, true);
					theirs.To = true;
					theirs.Ask = false;
					Presence(contact, me, s, "subscribed");
					if (s.Available) Presence(contact, me, s, "available");
					break;
				case "unsubscribe":
					PendingIn(contact).Remove(me);
					if (mine != null) { mine.To = false; mine.Ask = false; }
					if (theirs != null) theirs.From = false;
					Presence(contact, me, s, "unsubscribe");
					break;
				case "unsubscribed":
					PendingIn(me).Remove(contact);
					if (mine != null) mine.From = false;
					if (theirs != null) { theirs.To = false; theirs.Ask = false; }
					Presence(contact, me, s, "unsubscribed");
					if (s.Available) Presence(contact, me, s, "unavailable");
					break;
			}
		}

		void Availability(Session s, bool available)
		{
			s.Available = available;
			Account a;
			long uid;
			if (long.TryParse(s.User, out uid) && (a = _server.ById(uid)) != null) a.Profile.Status = available ? UserStatus.ONLINE : UserStatus.OFFLINE;
			Dictionary<string, Item> roster;
			if (!_rosters.TryGetValue(s.User, out roster)) return;
			foreach (KeyValuePair<string, Item> kv in roster)
			{
				if (kv.Value.From) Presence(kv.Key, s.User, s, available ? "available" : "unavailable");
				Session other = Online(kv.Key);
				if (available && kv.Value.To && other != null && other.Available) Presence(s.User, kv.Key, s, "available");
			}
			if (!available) return;
			foreach (string from in PendingIn(s.User)) Presence(s.User, from, s, "subscribe");
			List<Packet> box;
			if (_offline.TryGetValue(s.User, out box))
			{
				_offline.Remove(s.User);
				foreach (Packet m in box) Send(s, m);
			}
		}

		/// <summary>The server's announcement (plain text or {"id":context,"params":{...}}) to the occupants of the public rooms.</summary>
		internal void Announce(string body)
		{
			foreach (KeyValuePair<string, Room> r in _rooms)
				if (_server.Catalog.PublicRooms.Contains(new Jid(r.Key).User))
					foreach (Session o in r.Value.Occupants.Values) Send(o, new Packet { Kind = "message", Type = "groupchat", From = r.Key + "/server", Body = body });
		}

		void ExitRoom(Session s, string jid, Room room)
		{
			foreach (KeyValuePair<string, Session> o in new List<KeyValuePair<string, Session>>(room.Occupants))
				if (o.Value == s)
				{
					room.Occupants.Remove(o.Key);
					Packet gone = new Packet { Kind = "presence", From = jid + "/" + o.Key, Type = "unavailable" };
					Send(s, gone);
					foreach (Session other in room.Occupants.Values) Send(other, gone);
				}
		}

		void Leave(Session s)
		{
			if (s.User == null || Online(s.User) != s) return;
			foreach (KeyValuePair<string, Room> r in _rooms) ExitRoom(s, r.Key, r.Value);
			if (s.Available) Availability(s, false);
			_online.Remove(s.User);
		}
	}
}

// Stand-in for the MatriX XMPP library (Matrix.Xmpp.*): the enums, stanzas parts and event arguments ChatClient reads.
using System.Collections.Generic;

namespace Matrix.Xmpp
{
	public enum MessageType { Chat, Groupchat, Headline }

	public enum PresenceType { Available, Subscribe, Subscribed, Unavailable, Unsubscribe, Unsubscribed, Probe, Error }
}

namespace Matrix.Xmpp.Sasl
{
	public enum FailureCondition { NotAuthorized }

	public class Failure
	{
		public FailureCondition Condition { get; set; }
	}

	public class SaslEventArgs : Matrix.EventArgs
	{
		public Failure Failure { get; set; }
	}
}

namespace Matrix.Xmpp.Roster
{
	public enum Ask { None, Subscribe }

	public class RosterItem
	{
		public Jid Jid { get; set; }
		public string Name { get; set; }
		public Ask Ask { get; set; }
	}

	public class RosterEventArgs : Matrix.EventArgs
	{
		public RosterItem RosterItem { get; set; }
	}
}

namespace Matrix.Xmpp.Muc.User
{
	public enum StatusCode { Initially_Locked = 201 }

	public class MucUser
	{
		readonly List<int> _status;

		public MucUser(List<int> status) { _status = status ?? new List<int>(); }

		public bool HasStatus(StatusCode status) { return _status.Contains((int)status); }
	}
}

namespace Matrix.Xmpp.Register
{
	public class Register
	{
		public string Username { get; set; }
		public string Password { get; set; }

		/// <summary>The stand-in's registration carries no data forms, so there is nothing to remove.</summary>
		public void RemoveAll<T>() { }
	}

	public class RegisterEventArgs : Matrix.EventArgs
	{
		public Register Register { get; set; }
	}
}

namespace Matrix.Xmpp.Disco
{
	public class Item
	{
		public Jid Jid { get; set; }
	}

	public class DiscoItems
	{
		readonly Item[] _items;

		public DiscoItems(Item[] items) { _items = items; }

		public Item[] GetItems() { return _items; }
	}

	public class DiscoIqEventArgs : Matrix.EventArgs
	{
		public DiscoItems Items { get; set; }
	}
}

namespace Matrix.Xmpp.XData
{
	public class Data
	{
	}
}

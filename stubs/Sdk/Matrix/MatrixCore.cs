// Stand-in for the MatriX XMPP library (Matrix, Matrix.License): event arguments, Jid and the licence manager.
using System;

namespace Matrix
{
	public class EventArgs : System.EventArgs
	{
	}

	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(Exception exception) { Exception = exception; }
		public Exception Exception { get; private set; }
	}

	public class TextEventArgs : EventArgs
	{
		public TextEventArgs(string text) { Text = text; }
		public string Text { get; private set; }
	}

	/// <summary>"user@server/resource"; User is null when there is no '@'.</summary>
	public class Jid
	{
		readonly string _full;

		public Jid(string jid)
		{
			_full = jid ?? string.Empty;
			string bare = _full;
			int slash = bare.IndexOf('/');
			if (slash >= 0)
				bare = bare.Substring(0, slash);
			int at = bare.IndexOf('@');
			User = at >= 0 ? bare.Substring(0, at) : null;
			Server = bare.Substring(at + 1);
		}

		public string User { get; private set; }
		public string Server { get; private set; }

		public override string ToString() { return _full; }

		public static implicit operator Jid(string jid) { return jid == null ? null : new Jid(jid); }
		public static explicit operator string(Jid jid) { return jid == null ? null : jid._full; }
	}
}

namespace Matrix.License
{
	/// <summary>Takes the key it is given and grants nothing; the stand-in has nothing to unlock.</summary>
	public static class LicenseManager
	{
		public static void SetLicense(string license) { }
	}
}

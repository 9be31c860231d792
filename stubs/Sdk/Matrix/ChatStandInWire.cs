// Stand-in for the MatriX XMPP library (Matrix.*): the stand-in's own line-based JSON protocol, shared by XmppClient and the chat server stand-in.
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Matrix
{
	/// <summary>
	/// One JSON object (a Packet) per line, UTF-8. Jids are "user@domain[/resource]"; Type is a lower-case
	/// MessageType or PresenceType name. Client to server: open{To=domain}, register{User,Password},
	/// login{User,Password}, roster{}, roster-add{Jid,Name}, roster-remove{Jid}, presence{To?,Type,Body=reason,Name=nick},
	/// message{To,Type,Subject,Body}, enter-room{To=room jid,Name=nick,History}, exit-room{To,Name},
	/// instant-room{To}, disco-items{To}, close{}.
	/// Server to client: register-ok{}, register-error{}, login-ok{}, auth-error{}, roster{Items=[{Jid,Name,Ask}]},
	/// roster-item{Jid,Name,Ask}, presence{From,Type,Status=[201...]}, message{From,Type,Subject,Body,Stamp?},
	/// disco-items{From,Items=[{Jid}]}. The server ends a session by closing the connection.
	/// </summary>
	public static class ChatStandInWire
	{
		public class Packet
		{
			public string Kind;
			public string Jid;
			public string From;
			public string To;
			public string Type;
			public string Subject;
			public string Body;
			public string Name;
			public string User;
			public string Password;
			public bool Ask;
			public bool History;
			public System.DateTime? Stamp;
			public List<int> Status;
			public List<Packet> Items;
		}

		static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore,
			DefaultValueHandling = DefaultValueHandling.Ignore,
			DateTimeZoneHandling = DateTimeZoneHandling.Utc,
		};

		public static StreamReader CreateReader(Stream stream) { return new StreamReader(stream, new UTF8Encoding(false)); }
		public static StreamWriter CreateWriter(Stream stream) { return new StreamWriter(stream, new UTF8Encoding(false)); }

		public static string Serialize(Packet packet) { return JsonConvert.SerializeObject(packet, Formatting.None, Settings); }
		public static Packet Deserialize(string line) { return JsonConvert.DeserializeObject<Packet>(line, Settings); }

		/// <summary>Writes one packet line and flushes; callers writing from several threads lock around it.</summary>
		public static void Write(TextWriter writer, Packet packet)
		{
			writer.Write(Serialize(packet) + "\n");
			writer.Flush();
		}

		/// <summary>Reads the next packet; null at the end of the stream. Blank lines are skipped.</summary>
		public static Packet Read(TextReader reader)
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.Trim().Length > 0)
					return Deserialize(line);
			}
			return null;
		}
	}
}

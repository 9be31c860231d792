// Stand-in for the Photon client SDK (ExitGames.Client.Photon): the listener interface, message and status types the game's PhotonClient uses.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public enum ConnectionProtocol { Udp }

	public enum DebugLevel { ERROR, WARNING, INFO }

	/// <summary>
	/// Here the members take their default numbers from 0, in the order declared, unlike the real
	/// StatusCode's fixed values. A Disconnect frame's ReturnCode, which PhotonPeer casts straight
	/// to this enum, must therefore follow this order.
	/// </summary>
	public enum StatusCode
	{
		Connect, Disconnect, EncryptionEstablished, Exception, ExceptionOnConnect, SecurityExceptionOnConnect,
		TimeoutDisconnect, DisconnectByServer, DisconnectByServerLogic, DisconnectByServerUserLimit, ExceptionOnReceive
	}

	public interface IPhotonPeerListener
	{
		void DebugReturn(DebugLevel level, string message);
		void OnOperationResponse(OperationResponse operationResponse);
		void OnStatusChanged(StatusCode statusCode);
		void OnEvent(EventData eventData);
	}

	public class OperationResponse
	{
		public byte OperationCode { get; set; }
		public short ReturnCode { get; set; }
		public string DebugMessage { get; set; }
		public Dictionary<byte, object> Parameters { get; set; }
	}

	public class EventData
	{
		public byte Code { get; set; }
		public Dictionary<byte, object> Parameters { get; set; }
	}

	public class Hashtable : Dictionary<object, object>
	{
	}

	public delegate byte[] SerializeMethod(object customObject);
	public delegate object DeserializeMethod(byte[] serializedCustomObject);
}

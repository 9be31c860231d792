/*
 * Tells receivers that a battle object with a given type and id, owned by a player index, has been
 * removed, and round-trips those three fields through BinSerializer.
 */
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Util;
namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// Represents when an object has been removed
    /// </summary>
    public class BattleObjectRemovedEventArgs : System.EventArgs
    {
		public Domain.Enum.BattleObjectType Type;
		public ushort UniqueId;
		public int PlayerIndex;

		public static byte[] Serialize(object obj)
		{
			var data = (BattleObjectRemovedEventArgs)obj;
			using (var serializer = new BinSerializer())
			{
				// The enum is written first, ahead of the id, and Deserialize reads the fields in
				// this same order.
				serializer.SerializeEnum<BattleObjectType>(ref data.Type);
				serializer.Serialize(ref data.UniqueId);
				serializer.Serialize(ref data.PlayerIndex);

				return serializer.GetBuffer();
			}
		}

		public static object Deserialize(byte[] arg)
		{
			var e = new BattleObjectRemovedEventArgs();
			using (var deserializer = new BinSerializer(arg))
			{
				deserializer.SerializeEnum<BattleObjectType>(ref e.Type);
				deserializer.Serialize(ref e.UniqueId);
				deserializer.Serialize(ref e.PlayerIndex);
			}
			return e;
		}
	}
}

/*
 * Converts a hero state change to and from bytes through BinSerializer. Serialize writes the
 * fields into a fresh serializer and returns its buffer. Deserialize repeats the same
 * Serialize(ref) calls on a serializer built from the received bytes to fill a new instance.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// Represents when a hero's state has changed 
    /// </summary>
    public class BattleHeroStateChangeEventArgs : System.EventArgs
    {
		public ushort UniqueId;
		public HeroStatus CurrentState;
		public byte AttackIndex;
		public float LanePos;
		public Vector3D Direction;
		public uint Flags;


		public static byte[] Serialize(object obj)
		{
			var data = (BattleHeroStateChangeEventArgs)obj;
			using (var serializer = new BinSerializer())
			{
				// The wire order differs from the declaration order, with CurrentState written
				// after Direction; Deserialize must keep this exact sequence or every later field
				// is misread.
				serializer.Serialize(ref data.UniqueId);
				serializer.Serialize(ref data.AttackIndex);
				serializer.Serialize(ref data.LanePos);
				serializer.Serialize(ref data.Direction);
				serializer.SerializeEnum<HeroStatus>(ref data.CurrentState);
				serializer.Serialize(ref data.Flags);

				return serializer.GetBuffer();
			}
		}

		public static object Deserialize(byte[] arg)
		{
			var e = new BattleHeroStateChangeEventArgs();
			using (var deserializer = new BinSerializer(arg))
			{
				deserializer.Serialize(ref e.UniqueId);
				deserializer.Serialize(ref e.AttackIndex);
				deserializer.Serialize(ref e.LanePos);
				deserializer.Serialize(ref e.Direction);
				deserializer.SerializeEnum<HeroStatus>(ref e.CurrentState);
				deserializer.Serialize(ref e.Flags);
			}
			return e;
		}
	}
}

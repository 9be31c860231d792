/*
 * Carries a trap's per-frame position (a float position, lane index and 3D coordinates) and
 * round-trips it through BinSerializer; unlike the projectile update, it has no health or player
 * index.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// Represents when trap progress a frame
    /// </summary>
    public class BattleTrapUpdateEventArgs : System.EventArgs
    {
		public ushort UniqueId;
		public float Position;
		public byte LaneIndex;      // Index of the lane this trap is on
		public Vector3D Position3D;

		public static byte[] Serialize(object obj)
		{
			var data = (BattleTrapUpdateEventArgs)obj;
			using (var serializer = new BinSerializer())
			{
				// The order is UniqueId, Position, LaneIndex, then Position3D X, Y, Z; Deserialize
				// must read in this sequence or the floats are misaligned.
				serializer.Serialize(ref data.UniqueId);
				serializer.Serialize(ref data.Position);
				serializer.Serialize(ref data.LaneIndex);
				serializer.Serialize(ref data.Position3D.X);
				serializer.Serialize(ref data.Position3D.Y);
				serializer.Serialize(ref data.Position3D.Z);

				return serializer.GetBuffer();
			}
		}

		public static object Deserialize(byte[] arg)
		{
			var e = new BattleTrapUpdateEventArgs();
			using (var deserializer = new BinSerializer(arg))
			{
				deserializer.Serialize(ref e.UniqueId);
				deserializer.Serialize(ref e.Position);
				deserializer.Serialize(ref e.LaneIndex);
				deserializer.Serialize(ref e.Position3D.X);
				deserializer.Serialize(ref e.Position3D.Y);
				deserializer.Serialize(ref e.Position3D.Z);
			}
			return e;
		}
	}
}

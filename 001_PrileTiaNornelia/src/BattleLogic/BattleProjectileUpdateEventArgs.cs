/*
 * Carries a projectile's per-frame state (health, a float position, lane index, 3D position and
 * owner index) and round-trips it through BinSerializer. Position3D is written as three separate
 * components, and Deserialize reads every field back in the same order that Serialize wrote it.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// Represents when projectiles progress a frame
    /// </summary>
    public class BattleProjectileUpdateEventArgs : System.EventArgs
    {
		public ushort UniqueId;
		public ushort Health;
		public float Position;
		public byte LaneIndex;		// Index of the lane this projectile is on
		public Vector3D Position3D;
		public int PlayerIndex; // for objectclean

		public static byte[] Serialize(object obj)
		{
			var data = (BattleProjectileUpdateEventArgs)obj;
			using (var serializer = new BinSerializer())
			{
				// The order is UniqueId, Health, Position, LaneIndex, Position3D X/Y/Z, then
				// PlayerIndex; any new field must be added at the same point in both methods, or
				// every value after it is misread.
				serializer.Serialize(ref data.UniqueId);
				serializer.Serialize(ref data.Health);
				serializer.Serialize(ref data.Position);
				serializer.Serialize(ref data.LaneIndex);
				serializer.Serialize(ref data.Position3D.X);
				serializer.Serialize(ref data.Position3D.Y);
				serializer.Serialize(ref data.Position3D.Z);
				serializer.Serialize(ref data.PlayerIndex); // playerindex for ObjectCleanController

				return serializer.GetBuffer();
			}
		}

		public static object Deserialize(byte[] arg)
		{
			var e = new BattleProjectileUpdateEventArgs();
			using (var deserializer = new BinSerializer(arg))
			{
				deserializer.Serialize(ref e.UniqueId);
				deserializer.Serialize(ref e.Health);
				deserializer.Serialize(ref e.Position);
				deserializer.Serialize(ref e.LaneIndex);
				deserializer.Serialize(ref e.Position3D.X);
				deserializer.Serialize(ref e.Position3D.Y);
				deserializer.Serialize(ref e.Position3D.Z);
				deserializer.Serialize(ref e.PlayerIndex); // playerindex for ObjectCleanController
			}
			return e;
		}
	}
}

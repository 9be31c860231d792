/*
 * Describes a newly spawned trap (trap id, lane, owner and world position) and round-trips it
 * through BinSerializer, writing WorldPos as three separate components. Deserialize reads the
 * fields back in the exact order that Serialize wrote them.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// Represents when a trap is spawn on the field
    /// </summary>
    public class BattleTrapSpawnedEventArgs : System.EventArgs
    {
		public ushort UniqueId;
		public ushort TrapId;
		public byte LaneIndex;
		public int PlayerIndex;
		public bool IsOnLane;
		public ushort OwnerId;

		public Vector3D WorldPos;

        //for owner info, can be 0 or less
        public int OwnerHeroId;

        public static byte[] Serialize(object obj)
		{
			var data = (BattleTrapSpawnedEventArgs)obj;
			using (var serializer = new BinSerializer())
			{
				serializer.Serialize(ref data.UniqueId);
				serializer.Serialize(ref data.TrapId);
				serializer.Serialize(ref data.LaneIndex);
				serializer.Serialize(ref data.PlayerIndex);
				serializer.Serialize(ref data.IsOnLane);
				serializer.Serialize(ref data.OwnerId);

				// WorldPos is written component by component between OwnerId and OwnerHeroId.
				// OwnerHeroId comes last here, unlike in the projectile spawn message, so keep
				// both methods aligned when reordering.
				serializer.Serialize(ref data.WorldPos.X);
				serializer.Serialize(ref data.WorldPos.Y);
				serializer.Serialize(ref data.WorldPos.Z);

				serializer.Serialize(ref data.OwnerHeroId);

				return serializer.GetBuffer();
			}
		}

		public static object Deserialize(byte[] arg)
		{
			// A new instance is built on each call, and its fields are filled only by the reads
			// below, in the same sequence as the writes.
			var ns = new BattleTrapSpawnedEventArgs();
			using (var deserializer = new BinSerializer(arg))
			{
				deserializer.Serialize(ref ns.UniqueId);
				deserializer.Serialize(ref ns.TrapId);
				deserializer.Serialize(ref ns.LaneIndex);
				deserializer.Serialize(ref ns.PlayerIndex);
				deserializer.Serialize(ref ns.IsOnLane);
				deserializer.Serialize(ref ns.OwnerId);

				deserializer.Serialize(ref ns.WorldPos.X);
				deserializer.Serialize(ref ns.WorldPos.Y);
				deserializer.Serialize(ref ns.WorldPos.Z);

				deserializer.Serialize(ref ns.OwnerHeroId);
			}
			return ns;
		}
	}
}

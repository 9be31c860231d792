/*
 * Describes a newly spawned projectile (type, lane, owner, target ids and two world positions) and
 * round-trips it through BinSerializer. The scalars are written first, then a byte-prefixed list
 * of target ids, then the X, Y and Z of WorldPosition and of TargetPosition, one component at a
 * time. Deserialize mirrors that exact order.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Util;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// Represents when a projectile is spawn any field
    /// </summary>
    public class BattleProjectileSpawnedEventArgs : System.EventArgs
    {
		public ushort UniqueId;
		public ushort ProjectileTypeId;
		public byte LaneIndex;
		public int PlayerIndex;
		public bool IsOnLane;
		public ushort OwnerId;
		public List<ushort> TargetIds;

		//for health bar spawn
		public Vector3D WorldPosition;
		public Vector3D TargetPosition;

        //for owner info, can be 0 or less
        public int OwnerHeroId;

		public static byte[] Serialize(object obj)
		{
			var data = (BattleProjectileSpawnedEventArgs)obj;
			using (var serializer = new BinSerializer())
			{
				serializer.Serialize(ref data.UniqueId);
				serializer.Serialize(ref data.ProjectileTypeId);
				serializer.Serialize(ref data.LaneIndex);
				serializer.Serialize(ref data.PlayerIndex);
				serializer.Serialize(ref data.IsOnLane);
				serializer.Serialize(ref data.OwnerId);
				// OwnerHeroId is written here, before the targets, even though it is declared
				// last; the trap spawn message puts it at the end instead, so the two layouts are
				// not interchangeable.
				serializer.Serialize(ref data.OwnerHeroId);

				// A null TargetIds sends a count of 0, and the byte cast limits the list to 255
				// ids; for example, 3 targets give a count byte of 3 followed by three ushorts.
				byte totalTarget = data.TargetIds != null ? (byte)data.TargetIds.Count : (byte)0;
				serializer.Serialize(ref totalTarget);
				for(int i = 0; i < totalTarget; i++)
				{
					ushort temp = data.TargetIds[i];
					serializer.Serialize(ref temp);
				}

				serializer.Serialize(ref data.WorldPosition.X);
				serializer.Serialize(ref data.WorldPosition.Y);
				serializer.Serialize(ref data.WorldPosition.Z);

				serializer.Serialize(ref data.TargetPosition.X);
				serializer.Serialize(ref data.TargetPosition.Y);
				serializer.Serialize(ref data.TargetPosition.Z);

				return serializer.GetBuffer();
			}
		}

		public static object Deserialize(byte[] arg)
	    {
		    var ns = new BattleProjectileSpawnedEventArgs();
		    using (var deserializer = new BinSerializer(arg))
		    {
			    byte total = 0;

				deserializer.Serialize(ref ns.UniqueId);
				deserializer.Serialize(ref ns.ProjectileTypeId);
				deserializer.Serialize(ref ns.LaneIndex);
				deserializer.Serialize(ref ns.PlayerIndex);
				deserializer.Serialize(ref ns.IsOnLane);
				deserializer.Serialize(ref ns.OwnerId);
				deserializer.Serialize(ref ns.OwnerHeroId);
				deserializer.Serialize(ref total);

				// TargetIds is always a new list after reading, and it is empty when the count was
				// 0.
				ns.TargetIds = new List<ushort>(total);
				for(int i = 0; i < total; i++)
				{
					ushort temp = 0;
					deserializer.Serialize(ref temp);
					ns.TargetIds.Add(temp);
				}

				deserializer.Serialize(ref ns.WorldPosition.X);
				deserializer.Serialize(ref ns.WorldPosition.Y);
				deserializer.Serialize(ref ns.WorldPosition.Z);

				deserializer.Serialize(ref ns.TargetPosition.X);
				deserializer.Serialize(ref ns.TargetPosition.Y);
				deserializer.Serialize(ref ns.TargetPosition.Z);
			}
		    return ns;
	    }
	}
}

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Util;
using System;

namespace PrileTia.Nornelia.BattleLogic
{
	/// <summary>
	/// Represents what happens when Projectile objects hit something e.g. Ground or Hero
	/// </summary>
	public class BattleProjectileHitEventArgs : System.EventArgs
    {
        // unique id of projectile
        public uint UniqueId;
		// Id/Type value scriptable object
		public ushort TypeId;
		// Who owns the projectile
		public byte PlayerIndex;


		/// <summary>
		/// Writes the fields in a fixed order: UniqueId, TypeId, PlayerIndex. Deserialize reads
		/// them back in the same order, so any reordering or new field must be made in both
		/// methods.
		/// </summary>
		public static byte[] Serialize(object obj)
		{
			var data = (BattleProjectileHitEventArgs)obj;
			using (var serializer = new BinSerializer())
			{
				serializer.Serialize(ref data.UniqueId);
				serializer.Serialize(ref data.TypeId);
				serializer.Serialize(ref data.PlayerIndex);

				return serializer.GetBuffer();
			}
		}

		/// <summary>
		/// Expects a buffer produced by Serialize above; fields are read strictly in write order.
		/// </summary>
		public static object Deserialize(byte[] arg)
		{
			var e = new BattleProjectileHitEventArgs();
			using (var deserializer = new BinSerializer(arg))
			{
				deserializer.Serialize(ref e.UniqueId);
				deserializer.Serialize(ref e.TypeId);
				deserializer.Serialize(ref e.PlayerIndex);
			}
			return e;
		}
	}
}

/*
 * Packs a hero-hit event into a fixed 14-byte little-endian record with BinaryWriter and unpacks
 * it with BinaryReader; Deserialize must read the fields in exactly the order and widths that
 * Serialize wrote them.
 */
using System;
using System.IO;

namespace PrileTia.Nornelia.BattleLogic
{
	/// <summary>
	/// represents a taken hit my a Hero-derived object
	/// </summary>
	public class BattleHeroHitEventArgs : System.EventArgs
    {
        public ushort UniqueId;
        public int Damage;
        public int AttackerHeroId;
        public byte AttackIndex;
        public ushort AttackerUniqueId;
        public bool IsImmunity;

		public static byte[] Serialize(object obj)
		{
			// A non-null obj of any other type makes this cast throw InvalidCastException.
			var data = (BattleHeroHitEventArgs)obj;
			using (var ms = new MemoryStream())
			using (var writer = new BinaryWriter(ms))
			{
				// Layout: UniqueId 2 bytes, Damage 4, AttackerHeroId 4, AttackIndex 1,
				// AttackerUniqueId 2, IsImmunity 1, for a total of 14.
				writer.Write(data.UniqueId);
				writer.Write(data.Damage);
				writer.Write(data.AttackerHeroId);
				writer.Write(data.AttackIndex);
				writer.Write(data.AttackerUniqueId);
				writer.Write(data.IsImmunity);

				return ms.ToArray();
			}
		}
		public static object Deserialize(byte[] arg)
		{
			// An array shorter than 14 bytes makes one of the reads throw EndOfStreamException;
			// any extra trailing bytes are ignored.
			var result = new BinaryReader(new MemoryStream(arg));
			var e = new BattleHeroHitEventArgs
			{
				UniqueId = result.ReadUInt16(),
				Damage = result.ReadInt32(),
				AttackerHeroId = result.ReadInt32(),
				AttackIndex = result.ReadByte(),
				AttackerUniqueId = result.ReadUInt16(),
				IsImmunity = result.ReadBoolean()
			};

			return e;

		}
	}
}

/*
 * Defines two hero messages that round-trip through BinSerializer: a full per-update snapshot of
 * one hero, and a reset-animation notice that carries only the hero's id. Each Serialize writes
 * fields into a new serializer and returns its buffer. Each Deserialize repeats the identical call
 * sequence on a serializer built from the received bytes, so the two methods of a class must stay
 * in step.
 */
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic
{
	/// <summary>
	/// Represents when a hero updates (changes flags, state, whatever else, in an update)
	/// the heroflags, heroconditions (sercom flags)
	/// </summary>

	public class BattleHeroUpdateEventArgs : System.EventArgs
    {
		public ushort UniqueId;
		public ushort CurrentHealth;
		public float Position;
		public byte LaneIndex;
		public int PlayerIndex;
		public Domain.Enum.HeroStatus CurrentState;
		public byte AttackIndex;
		public Domain.Vector3D Direction;
		public uint Flags;

		/// <summary>
		/// The serialized order is UniqueId, CurrentHealth, Position, LaneIndex, PlayerIndex,
		/// AttackIndex, Direction, CurrentState, Flags, which is not the declaration order; a new
		/// field must be inserted at the same spot in both methods.
		/// </summary>
		public static byte[] Serialize(object obj)
		{
			BattleHeroUpdateEventArgs data = (BattleHeroUpdateEventArgs)obj;
			using (var serializer = new BinSerializer())
			{
				serializer.Serialize(ref data.UniqueId);
				serializer.Serialize(ref data.CurrentHealth);
				serializer.Serialize(ref data.Position);
				serializer.Serialize(ref data.LaneIndex);
				serializer.Serialize(ref data.PlayerIndex);
				serializer.Serialize(ref data.AttackIndex);
				serializer.Serialize(ref data.Direction);
				serializer.SerializeEnum<Domain.Enum.HeroStatus>(ref data.CurrentState);
				serializer.Serialize(ref data.Flags);

				return serializer.GetBuffer();
			}
		}

		public static object Deserialize(byte[] arg)
		{
			BattleHeroUpdateEventArgs e = new BattleHeroUpdateEventArgs();
			using (var deserializer = new BinSerializer(arg))
			{
				deserializer.Serialize(ref e.UniqueId);
				deserializer.Serialize(ref e.CurrentHealth);
				deserializer.Serialize(ref e.Position);
				deserializer.Serialize(ref e.LaneIndex);
				deserializer.Serialize(ref e.PlayerIndex);
				deserializer.Serialize(ref e.AttackIndex);
				deserializer.Serialize(ref e.Direction);
				deserializer.SerializeEnum<Domain.Enum.HeroStatus>(ref e.CurrentState);
				deserializer.Serialize(ref e.Flags);
			}
			return e;
		}
	}

    /// <summary>
    /// Tells Animator to restart. Used for sercom flags
    /// </summary>
    public class BattleHeroResetAnimEventArgs : System.EventArgs
    {
        public ushort UniqueId;

        /// <summary>
        /// The payload is only UniqueId, so the receiver learns which hero to reset and nothing
        /// more.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            BattleHeroResetAnimEventArgs data = (BattleHeroResetAnimEventArgs)obj;
            using (var serializer = new BinSerializer())
            {
                serializer.Serialize(ref data.UniqueId);

                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleHeroResetAnimEventArgs e = new BattleHeroResetAnimEventArgs();
            using (var deserializer = new BinSerializer(arg))
            {
                deserializer.Serialize(ref e.UniqueId);
            }
            return e;
        }
    }


}

using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.BattleLogic
{
	/// <summary>
	/// Data of all Hero and all Objects on the lane
	/// sends data so client watching could also know data of other clients (mostly heroes)
	/// </summary>
    public class MatchSyncDataArgs : System.EventArgs
    {
        public List<Hero> Heroes;
		public List<Trap> Traps;
		public List<Projectile> Projectiles;

        public struct Hero
        {
			public ushort UniqueId;
            public ushort HeroId;
            public short PlayerIndex;
            public byte LaneIndex;
            public HeroStatus State;
        }

        public struct Projectile
        {
			public ushort UniqueId;
            public ushort ProjectileId;
            public short PlayerIndex;
        }

        public struct Trap
        {
			public ushort UniqueId;
            public ushort TrapId;
            public short PlayerIndex;
            /// <summary>
            /// Traps carry a world position, while heroes carry lane and state, and projectiles
            /// only ids and owner.
            /// </summary>
            public Domain.Vector3D WorldPos;
        }

        /// <summary>
        /// All three lists start empty rather than null, so callers can add entries or loop over
        /// them straight away.
        /// </summary>
        public MatchSyncDataArgs()
		{
			Heroes = new List<Hero>();
			Traps = new List<Trap>();
			Projectiles = new List<Projectile>();
		}
	}
}

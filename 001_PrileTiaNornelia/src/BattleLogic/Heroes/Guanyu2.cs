/*
 * Extends the base hero with two values, an integer energy and a float omni slash delay, both zero
 * at construction and freely read and written through plain properties.
 */
using PrileTia.Nornelia.BattleLogic.Projectiles;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Heroes
{
	public class Guanyu2 : Hero 
	{
		private int _energy;
		private float _omniSlashDelay;

		public int Energy
		{
			get { return _energy; }
			set { _energy = value; }
		}

		public float OmniSlashDelay 
		{
			get { return _omniSlashDelay; }
			set { _omniSlashDelay = value; }
		}

		public Guanyu2(HeroStats stats) : base(stats)
		{
			_energy = 0;
			_omniSlashDelay = 0.0f;
		}
	}
}

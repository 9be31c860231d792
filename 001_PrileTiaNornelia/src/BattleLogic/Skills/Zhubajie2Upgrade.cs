using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    /// <summary>
    /// The three lists are read by the same upgrade index, so each needs an entry for every
    /// upgrade.
    /// </summary>
    public class Zhubajie2UpgradeExTraInfo
    {
        public List<float> UpgradeDelayList;
        public List<int> IncrementHealthList;
        public List<float> UpgradeCycleLenghtList;
    }
	public class Zhubajie2Upgrade : ISkill
	{
        #region Variables
        
        /// <summary>
        /// Skill owner
        /// </summary>
        private ZhubajieTower2 _owner;
        /// <summary>
        /// Skill index.
        /// </summary>
        private byte _index;
        /// <summary>
        /// Skill stats.
        /// </summary>
        private HeroSkillStats _stats;
        /// <summary>
        /// Match where the skill is taking place.
        /// </summary>
        private Match _match;
        /// <summary>
        /// Current cycle time.
        /// </summary>
        private float _currentCycleTime;
        /// <summary>
        /// Time in seconds of the last execution of this skill.
        /// </summary>
        private float _cooldownStartTime;
        /// <summary>
        /// Health list to increment based on the index.
        /// </summary>
        private List<int> _incrementHealthList;
        /// <summary>
        /// Delay time to keep in this state.
        /// </summary>
        public List<float> _upgradeCycleLenghtList;
        /// <summary>
        /// Delay time before the first upgrade.
        /// </summary>
        public List<float> _upgradeDelayList;
        /// <summary>
        /// Use count.
        /// </summary>
        private int _useCount;
        private Zhubajie2UpgradeExTraInfo _extra;

        /// <summary>
        /// Current upgrade index.
        /// </summary>
        private int _currentUpgradeIndex;


        #endregion Variables

        #region ISkill implementation

        /// <summary>
        /// Setups the specified index.
        /// </summary>
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            // This skill only works for a ZhubajieTower2 owner.
            _owner = owner as ZhubajieTower2;
            _stats = stats;
            _match = owner.Match;
            // The first delay is counted from setup, not from battle start.
            _cooldownStartTime = _match.GetTimeSinceBattleStart();


            if (stats.Extra != null)
            {
                _extra = Newtonsoft.Json.JsonConvert.DeserializeObject<Zhubajie2UpgradeExTraInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(_stats.Extra));
                _incrementHealthList = _extra.IncrementHealthList;
                _upgradeDelayList = _extra.UpgradeDelayList;
                _upgradeCycleLenghtList = _extra.UpgradeCycleLenghtList;
            }
        }

		/// <summary>
		/// Can execute this skill
		/// </summary>
		public bool CanExecute()
		{
		   // Delays count from the last finished upgrade, and casting stops once every listed
		   // delay has been used.
		   return _currentUpgradeIndex < _upgradeDelayList.Count && _match.GetTimeSinceBattleStart() - _cooldownStartTime >= _upgradeDelayList[_currentUpgradeIndex] && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
		}

        public bool WantsExecute()
        {
            return true;
        }

		/// <summary>
		/// Find targets of this skill
		/// </summary>
		public List<IHero> FindTargets()
		{
			return null;
		}

        /// <summary>
		/// Enter this skill state. Used to setup the state where the skill is used.
		/// </summary>
		public void Enter()
        {
			_currentCycleTime = 0.0f;
		    _useCount++;
        }

		/// <summary>
		/// Simulates the specified delta time.
		/// </summary>
		public void Simulate(float deltaTime)
		{
            _currentCycleTime += deltaTime;
            // Each upgrade keeps the tower in this state for its own cycle length before it
            // applies.
            if (_currentCycleTime >= _upgradeCycleLenghtList[_currentUpgradeIndex])
            {
                _owner.MaxHealth += _incrementHealthList[_currentUpgradeIndex];
                // The health gain is passed to OnHit after MaxHealth grows, with the tower as both
                // target and source.
                _owner.OnHit(_owner, _incrementHealthList[_currentUpgradeIndex]);
                // Resetting here makes the next delay count from the end of this upgrade.
                _cooldownStartTime = _match.GetTimeSinceBattleStart();
                _currentUpgradeIndex++;
                _owner.GotoNextState();
            }
		}

		/// <summary>
		/// Exit this state.
		/// </summary>
		public void Exit() {}

		/// <summary>
		/// Destroys this skill. Use it to destroy and free references used by this skill.
		/// </summary>
		public void Destroy()
		{
			_stats = null;
			_owner = null;
			_match = null;
		}

        #endregion ISkill implementation
    }
}

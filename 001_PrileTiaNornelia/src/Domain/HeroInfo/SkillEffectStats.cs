using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.Domain.HeroInfo
{
    /// <summary>
    /// One effect a skill puts on its target (or on its owner with ApplyToOwner). ClassName names a
    /// class in BattleLogic.SkillEffects.
    /// </summary>
    public class SkillEffectStats
    {
        public string ClassName;
        public BattleSkillEffectType Type;
        public bool ApplyToOwner;
        public float Delay;
        public float Duration;
        public float Interval;
        public int Damage;
        public float DamageMultiplier;
        public float SpeedMultiplier;
        public float AttackSpeedMultiplier;
        public bool ChangeLaneToOwner;
        public int SpawnId;
        public Color3 HeroColor;
        public string OnHitPrefab;
        public string OnHitSound;
        public object Extra;
    }
}

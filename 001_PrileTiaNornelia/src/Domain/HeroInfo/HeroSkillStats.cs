using System.Collections.Generic;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.Domain.HeroInfo
{
    /// <summary>
    /// One skill of a hero. Damage is added to the target's health, so a negative value hurts.
    /// Hits are fractions of CycleLength; CosArc -1 turns the arc check off; MaxUses 0 is unlimited.
    /// </summary>
    public class HeroSkillStats
    {
        public string ClassName;
        public string AnimName;
        public string OnHitFx;
        public string OnHitSound;
        public HitForce Force;
        public BattleAttackType Type;
        public BattleTargetFilter TargetType;
        public BattleTargetLaneFilter LaneFilterType;
        public int Damage;
        public float Range;
        public float CosArc;
        public float Cooldown;
        public float CycleLength;
        public float ChargeSpeed;
        public int MaxUses;
        public List<float> Hits = new List<float>();
        public BattleSpawnType SpawnType;
        public int SpawnId;
        public BattleAttackType OwnerImmunity;
        public BattleAttackType OwnerInvisibility;
        public BattleSkillEffectType OwnerEffectImmunity;
        public bool WontAffectOwnerRotation;
        public object Extra;
        public List<SkillEffectStats> Effects = new List<SkillEffectStats>();
    }
}

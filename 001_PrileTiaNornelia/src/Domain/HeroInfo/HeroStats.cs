using System.Collections.Generic;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Domain.HeroInfo
{
    /// <summary>
    /// One hero type as loaded from the hero repo JSON. Health and Mana are the unit's health and
    /// its spawn cost; Speed is in world units per second; LifeTime 0 means no limit.
    /// </summary>
    public class HeroStats
    {
        public int HeroId;
        public string HeroClass;
        public Faction Faction;
        public int Health;
        public int Mana;
        public float Recharge;
        public float Speed;
        public float LifeTime;
        public float SpawnDuration;
        public float DeathDuration;
        public float SpawnOffsetFromOwner;
        public float CollisionRadius;
        public float HalfWidth;
        public HeroShapeType ShapeType;
        public bool NoLaneCheck;
        public int TargetPriority;
        public BattleAttackType Immunity;
        public BattleAttackType Invisibility;
        public BattleSkillEffectType EffectImmunity;
        public string SpawnClass;
        public string MoveClass;
        public string AttackClass;
        public string IdleClass;
        public string DeathClass;
        public string SpawnAnim;
        public string MoveAnim;
        public string IdleAnim;
        public string DeathAnim;
        public bool ResumeAfterStun;
        public bool NoResetPlayerIndexAfterDeath;
        public object Extra;
        public List<HeroSkillStats> Skills = new List<HeroSkillStats>();
    }
}

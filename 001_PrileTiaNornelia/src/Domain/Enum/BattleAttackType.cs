/*
 * Bit flags for attack kinds; None, Default and AttackAll are all 0.
 */
using System;

namespace PrileTia.Nornelia.Domain.Enum
{
    [Flags]
    public enum BattleAttackType : uint
    {
        Melee = 1u,
        Range = 2u,
        Physical = 4u,
        Magical = 8u,
        Possess = 16u,
        Heal = 32u,
        ImmunityHeal = 64u,
        Artifact = 1u << 30,
        /// <summary>
        /// (1u &lt;&lt; 30) - 1 sets every bit below Artifact. Undetectable, (1u &lt;&lt; 31) - 1,
        /// also includes Artifact.
        /// </summary>
        Unblockable = (1u << 30) - 1,
        Undetectable = (1u << 31) - 1,
        None = 0,
        Default = 0,
        AttackAll = 0,
        HealthDamage = 128u,
        AttackerSelfHeal = 256u
    }
}

/*
 * Bit flags on a uint for battle skill effects, one bit each from Stun (1) to LockHPBar (2^26), so
 * one value can hold several effects. Positive and Negative are masks for testing whether a set
 * holds helpful or harmful effects.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
	[System.Flags]
    public enum BattleSkillEffectType : uint
    {
        None = 0U,
        Stun = 1U,
        Fear = 2U,
        Possess = 4U,
        Buff = 8U,
        Knockback = 16U,
        InstantKill = 32U,
        DOT = 64U,
        PeachSplit = 128U,
        Pull = 256U,
        AraxxiaSlow = 512U,
        Petrify = 1024U,
        SmuffieHeal = 2048U,
        OniChomp = 4096U,
        WraithHideMesh = 8192U,
        Freeze = 16384U,
        UrielImmunity = 32768U,
        SpinStun = 65536U,
        TrollStun = 131072U,
        GaiaclawDOT = 262144U,
        PoisonDOT = 524288U,
        Ares2Buff = 1048576U,
        Perseus2SpeedAttack = 2097152U,
        Whimsy = 4194304U,
        Troll2MinionDOT = 8388608U,
        /// <summary>
        /// All is 0x7FFFFFFF, every bit but the top one, so it also covers the three flags declared
        /// after it and any unused lower bits.
        /// </summary>
        All = 2147483647U,
        Positive = Buff | SmuffieHeal | UrielImmunity | Ares2Buff | Perseus2SpeedAttack,
        /// <summary>
        /// Negative is derived from All, so CloneMedusa, Silence and LockHPBar count as negative. A
        /// new helpful flag must be added to Positive or it lands here.
        /// </summary>
        Negative = All & ~Positive,
        CloneMedusa = 16777216U,
        Silence = 33554432U,
        LockHPBar = 67108864U,
        /// <summary>
        /// The aliases share their target's bit, so a test for MedusaPetrify also matches Petrify.
        /// </summary>
        MedusaPetrify = Petrify,
        PullBackOnHit = Pull,
        PushBackByDistance = Knockback,
        FreezeTimeByDuration = SpinStun,
        Conversion = Possess,
        AidagaInvincibility = WraithHideMesh,
        SpeedChange = AraxxiaSlow
    }
}

namespace PrileTia.Nornelia.Domain.Enum
{
    /// <summary>
    /// Compared with a hero's CurrentInvisibility (a BattleAttackType); Invisible is the value of a
    /// hero that hides from no attack type.
    /// </summary>
    public static class BattleInvisibilityType
    {
        public const BattleAttackType Invisible = BattleAttackType.None;
    }
}

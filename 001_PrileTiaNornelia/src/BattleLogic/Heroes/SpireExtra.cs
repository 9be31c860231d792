namespace PrileTia.Nornelia.BattleLogic.Heroes
{
    /// <summary>
    /// Spire settings read from HeroStats.Extra. SpawnLaneIndex -1 picks any lane but the Spire's.
    /// </summary>
    public class SpireExtra
    {
        public int SpawnLaneIndex;
        public int SpawnId;
        public int HeavenSpawnId;
        public int HellSpawnId;
        public float WendigoDelay;
        public float RespawnDelay;
    }
}

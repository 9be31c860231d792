/*
 * Plain data holder of public fields with no behaviour of its own.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Wraith2PossessExtra
    {
        public bool CloneTarget;
        public float CloneHPMultiplier;
        public int DeflectForce;
        public bool ImmediateClone;
    }
}

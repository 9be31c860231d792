/*
 * A plain data holder of three boolean options; the class has no logic, and each field defaults to
 * false.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using Vector3D = PrileTia.Nornelia.Domain.Vector3D;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    internal class Valkyrie2SpawnExtraInfo
    {
        public bool Linked;
        public bool RandomLane;
        public bool ExculdeOwnerLane;
    }
}

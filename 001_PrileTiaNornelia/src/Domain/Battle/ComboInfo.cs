using System.Collections.Generic;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.Domain.Battle
{
    /// <summary>
    /// A combo needs all of HeroIds ready; it spawns hero SpawnId (Type Hero) or trap ComboId (Type Trap).
    /// </summary>
    public class ComboInfo
    {
        public int ComboId;
        public BattleComboType Type;
        public List<int> HeroIds = new List<int>();
        public int SpawnId;
        public float Cooldown;
        public float IntroDuration;
        public bool UseWorldPos;
    }
}

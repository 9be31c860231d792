/*
 * Plain data class with one public float field, RadiusSq, that Newtonsoft.Json can fill from
 * serialized skill data.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class ExplodeOnTouchExtraInfo
    {
        public float RadiusSq;
    }  

}

/*
 * Pairs a spawned effect object with the stats of a skill effect.
 */
using PrileTia.Nornelia.Domain.HeroInfo;
using UnityEngine;
class ActiveSkillEffectData
{
    public GameObject FxObj;
    public SkillEffectStats Stats;
}

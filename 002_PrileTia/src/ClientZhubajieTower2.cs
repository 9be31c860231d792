/*
 * Reads a list of upgrade animations from one skill's extra data at spawn. It plays the next
 * animation each time the hero enters Attacking with that skill.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic;
using UnityEngine;
using Newtonsoft.Json;

public class Zhubajie2TowerExtraInfo
{
    public List<string> UpgradeAnimList;
}

class ClientZhubajieTower2 : ClientHero
{
    public int _Zhubajie2UpgradeSkillIndex;

    int _CurrentUpgradeIndex = 0;
    Zhubajie2TowerExtraInfo _extra;
    List<string> _upgradeAnimList = new List<string>();

    public override void Spawn(BattleHeroSpawnSucceedEventArgs arg)
    {
        base.Spawn(arg);

        if (_stats != null && _stats.Skills[_Zhubajie2UpgradeSkillIndex].Extra != null)
        {
            // Extra is serialized to JSON and read back, so whatever object it holds becomes a
            // typed Zhubajie2TowerExtraInfo.
            _extra = JsonConvert.DeserializeObject<Zhubajie2TowerExtraInfo>(JsonConvert.SerializeObject(_stats.Skills[_Zhubajie2UpgradeSkillIndex].Extra));
            _upgradeAnimList = _extra.UpgradeAnimList;
        }
    }

    public override void ChangeState(BattleHeroStateChangeEventArgs args)
    {
        base.ChangeState(args);

        if(CurrentState == PrileTia.Nornelia.Domain.Enum.HeroStatus.Attacking
            && args.AttackIndex == _Zhubajie2UpgradeSkillIndex)
        {
            string anim = _upgradeAnimList[_CurrentUpgradeIndex];

            // An empty entry plays nothing but still uses up its upgrade step.
            if (!string.IsNullOrEmpty(anim))
            {
                PlayAnim(anim);
            }

            _CurrentUpgradeIndex ++;
        }
    }
}

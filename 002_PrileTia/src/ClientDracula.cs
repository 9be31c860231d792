/*
 * Hero that holds two skill index fields and hands every state change to the base class unchanged.
 */
using UnityEngine;
using PrileTia.Nornelia.BattleLogic;

public class ClientDracula : ClientHero {
	public int BatFormSkillIndex;
	public int NormalFormSkillIndex;

    public override void ChangeState(BattleHeroStateChangeEventArgs args)
    {
        base.ChangeState(args);
    }
}

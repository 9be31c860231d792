/*
 * Hero that only adds a scene reference to a spear transform.
 */
using UnityEngine;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Enum;


public class ClientShawujing2 : ClientHero {
	
	public Transform StaticSpear;
}

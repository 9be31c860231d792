/*
 * Outputs the hero's path index as an int under "laneIndex"; init fails when no hero is assigned.
 */
using UnityEngine;

public class UIActionGetHeroLaneIndex : UIAction
{
	[SerializeField]
	ClientHero Hero;
	
	protected override bool _onInit (object parm)
	{
		if(Hero == null)
		{
			return false;
		}
		DATASET output = new DATASET();
		
		output.Add("laneIndex", (int)Hero.PathIndex);
		OutputParameter = output;
		return true;
	}
}

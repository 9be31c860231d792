/*
 * Holds lane, player, team and spawn id values on a scene object, with no behaviour of its own.
 */
using UnityEngine;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;

public class DefaultSpawnMarker : MonoBehaviour 
{
	public int LaneIndex;
	public int PlayerIndex;
    public int TeamIndex;
    public int SpawnId;
    
}

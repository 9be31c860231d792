/*
 * Turns this object once at startup to face the opposing player's throne, chosen from the
 * ThroneMarker objects in the scene. Does nothing when no ClientBattleManager instance exists.
 */
using System.Linq;
using UnityEngine;

public class LookAtOppThrone : MonoBehaviour
{
	// Use this for initialization
	private void Start ()
    {
        if (ClientBattleManager.Instance == null)
        {
            return;
        }
		ThroneMarker[] thrones = FindObjectsOfType<ThroneMarker>();
		// At least one ThroneMarker must exist, because index 0 is read without a check.
		ThroneMarker oppThrone = thrones[0];
        // In single player the farthest throne counts as the opponent's. Comparing squared
        // distances keeps the same order without taking square roots.
        if (ClientBattleManager.IsSinglePlayer)
        {
            float distance = (thrones[0].transform.position - transform.position).sqrMagnitude;
            for (int i = 1; i < thrones.Length; ++i)
            {
                float d = (thrones[i].transform.position - transform.position).sqrMagnitude;
                if (d > distance)
                {
                    distance = d;
                    oppThrone = thrones[i];
                }
            }
        }
        else
        {
            // With player indices 0 and 1, 1 - MyIndex gives the other player, so MyIndex 0
            // selects the throne with index 1.
            oppThrone = thrones.First(t => t.PlayerIndex == 1 - ClientBattleManager.Instance.MyIndex);
        }
        
        if (oppThrone != null)
        {
            transform.LookAt(oppThrone.transform);
        }
	}
	
	// Update is called once per frame
	private void Update ()
    {
	
	}
}

/*
 * Places this hero at the first ThroneMarker whose PlayerIndex matches the spawning player,
 * copying its position and rotation. SetPosition does nothing here, so path-based positioning is
 * turned off.
 */
using UnityEngine;

public class ClientZeus : ClientHero {

    public override void Spawn(PrileTia.Nornelia.BattleLogic.BattleHeroSpawnSucceedEventArgs arg)
    {
        base.Spawn(arg);

        var markers = FindObjectsOfType<ThroneMarker>();

        foreach (var marker in markers)
        {
            if (marker.PlayerIndex == arg.PlayerIndex)
            {
                CachedTransform.position = marker.transform.position;
                CachedTransform.rotation = marker.transform.rotation;
                break;
            }
        }
    }

    public override void SetPosition(float dist, float lookAhead = 0.1f){}

}

/*
 * Places a lava projectile at the marker of the spawning player's own throne and turns it to face
 * the opposing player's throne. HandleServerUpdate does nothing, so server positions do not move
 * it.
 */
using PrileTia.Nornelia.BattleLogic;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LeviathanLavaProjectile : ClientProjectile
{
    public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        base.Spawn(arg, activeHeroes);

        ThroneMarker[] thronemarkers = GameObject.FindObjectsOfType<ThroneMarker>();
        // Two-player indexing: player 0 faces marker 1 and player 1 faces marker 0.
        ThroneMarker targetMarker = thronemarkers.FirstOrDefault(t => t.PlayerIndex == (1 - arg.PlayerIndex));
        ThroneMarker destinationMarker = thronemarkers.FirstOrDefault(t => t.PlayerIndex == arg.PlayerIndex);

        // Either marker may be missing, and then that step is skipped.
        if (destinationMarker != null)
        {
            this.transform.position = destinationMarker.transform.position;
        }
        if (targetMarker != null)
        {
            this.transform.LookAt(targetMarker.transform);
        }
    }

    protected override void HandleServerUpdate(BattleProjectileUpdateEventArgs arg)
    {
        // do nothing;
    }
}

/*
 * Flies in a straight line along a heading sent as degrees in TargetPosition.X, moving every frame
 * at the projectile speed. Server updates snap it to their x and z while it keeps its own height.
 * It stops moving once no camera sees its renderer.
 */
using PrileTia.Nornelia.BattleLogic;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DirectionFollowProjectile : ClientProjectile
{
    private bool isDirectionFollowProjectile;

    private float degree;

    private Vector3 _dir;

    public void Update()
    {
        this.CachedTransform.position += this._dir * this._stats.Speed * Time.deltaTime;
    }

    public void OnBecameInvisible()
    {
        // Disabling the component stops Update, so the projectile freezes where it left view.
        base.enabled = false;
    }

    public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        base.Spawn(arg, activeHeroes);
        degree = arg.TargetPosition.X;
        _dir = ConvertToXZ(arg.TargetPosition.X).normalized;
        CachedTransform.rotation = Quaternion.AngleAxis(degree, Vector3.up);
    }

    private Vector3 ConvertToXZ(float degree)
    {
        // Cosine goes on x and sine on z, so 0 degrees gives +x and 90 gives roughly +z.
        return new Vector3((float)Math.Cos((double)(degree * 3.14f / 180f)), 0f, (float)Math.Sin((double)(degree * 3.14f / 180f)));
    }

    protected override void HandleServerUpdate(BattleProjectileUpdateEventArgs arg)
    {
        // Keeps the current height; only x and z come from the server.
        arg.Position3D.Y = CachedTransform.position.y;
        base.transform.position = VectorUtil.FromVector3D(arg.Position3D);
    }
}

/*
 * Moves a projectile through a chain of heroes, one after another. The heroes are given as a queue
 * of hero ids at spawn. Spawn takes the first id off the queue as the current target. Each Update
 * steps toward that target and, once inside the collision radius, can show a hop number and then
 * takes the next id. A remove from the server waits RemoveDelay seconds before the object is
 * destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChainProjectile : ClientProjectile
{
    public float RemoveDelay;
    public float HeightMultiplier = 1;
    public bool ShowChainingNumber = false;
    public float ChainingNumberScaleMultiplier = 1f;
    public Color ChainingNumberColor = Color.white;

    private Vector3 _lastTargetPos;
    private ClientHero _currentTarget;
    /// <summary>
    /// Remaining target ids. This is the list object from the spawn arguments, and each hop removes
    /// an entry from its front.
    /// </summary>
    private List<ushort> _targetIds;
    private List<ClientHero> _activeHeroes;

    /// <summary>
    /// Target count at spawn, used to turn the shrinking queue into a hop number.
    /// </summary>
    private int _maxHit;

    private void Update()
    {
        // With no target, or when no active hero matched the last id, the projectile stops moving.
        if (_currentTarget == null)
        {
            return;
        }
        
        _lastTargetPos = _currentTarget.CachedTransform.position;
        
        var targetDir = _lastTargetPos - CachedTransform.position;
        var moveDir = targetDir.normalized * _stats.Speed * Time.deltaTime;
        var newPos = CachedTransform.position;
        // Height is reset to the launch height times HeightMultiplier before the step is added.
        newPos.y = _launchPoint.y * HeightMultiplier;
        CachedTransform.position = newPos + moveDir;

        if (targetDir.sqrMagnitude < _stats.CollisionRadius * _stats.CollisionRadius)
        {
            if (_targetIds != null && ShowChainingNumber && !ClientBattleManager.IsReplayingMatch)
            {
                // Example: three ids give _maxHit 3 and leave two after spawn, so the hops show 1,
                // 2 and 3, and showing stops after 3.
                FloatingText.SetText((_maxHit - _targetIds.Count).ToString(), _lastTargetPos, ChainingNumberColor, ChainingNumberScaleMultiplier);

                if (_targetIds.Count == 0)
                {
                    ShowChainingNumber = false;
                }
            }
            if (_targetIds != null && _targetIds.Count > 0)
            {
                _currentTarget = _activeHeroes.Find(h => h.UniqueID == _targetIds[0]);
                _targetIds.RemoveAt(0);
            }
        }
    }

    public override void Spawn(PrileTia.Nornelia.BattleLogic.BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        base.Spawn(arg, activeHeroes);

        CachedTransform.position = VectorUtil.FromVector3D(arg.WorldPosition);
        _activeHeroes = activeHeroes;
        _targetIds = arg.TargetIds;
        _maxHit = _targetIds != null ? _targetIds.Count : 0;

        Debug.LogFormat("targets count:{0}", _maxHit);

        if (_targetIds != null && _targetIds.Count > 0)
        {
            _currentTarget = activeHeroes.Find(h => h.UniqueID == _targetIds[0]);
            _targetIds.RemoveAt(0);
        }
    }

    public override void ServerRemove()
    {
        StartCoroutine(DelayedRemove());
    }

    IEnumerator DelayedRemove()
    {
        yield return new WaitForSeconds(RemoveDelay);
        Destroy(gameObject);
    }
}

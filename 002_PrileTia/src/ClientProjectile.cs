/*
 * Moves a projectile on the client between server messages. Spawn picks one of three movement
 * modes: along a lane path, in a straight line towards an area-of-effect point, or chasing the
 * first target hero. Update advances the projectile each frame in that mode. HandleServerUpdate
 * snaps it to the server's position and resyncs the per-frame state, so local motion continues
 * from there. ServerRemove freezes motion and destroys the object after DestroyDelay.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic;
using UnityEngine;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;

public class ClientProjectile : MonoBehaviour
{
    protected ClientHero _owner;

    protected ProjectileStats _stats;

    protected Transform _cachedTransform;
    public Transform CachedTransform { get { if (_cachedTransform == null) _cachedTransform = transform; return _cachedTransform; } }

    public ProjectileStats Stats { get { return _stats; } }
    public float DestroyDelay;

    protected List<ClientHero> _targets = new List<ClientHero>();

    // path follow
    private bool _isPathFollow;
    private byte _laneIndex;
    private PathInfo _currentPath;
    /// <summary>
    /// Fraction along _currentPath, not a distance; Update adds speed divided by path length each
    /// second.
    /// </summary>
    private float _currentLanePos;

    // aoe follow
    private bool _isAoe;
    protected Vector3 _targetPosition;
    protected Vector3 _launchPoint;
    /// <summary>
    /// Position integrated by Update in the area and chase modes; Spawn and server updates reset it
    /// to the transform's position.
    /// </summary>
    protected Vector3 _currentlyPos;

    // target follow
    public bool LookAtTarget = true;
    /// <summary>
    /// Hero whose id is first in the spawn's target list; the chase mode follows it.
    /// </summary>
    protected ClientHero qm;

    /// <summary>
    /// Set by ServerRemove; from then on, Update leaves the projectile where it is during the
    /// destroy delay.
    /// </summary>
    protected bool _pendingRemove;
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (_pendingRemove)
            return;

        // Lane mode is tested first, so a lane projectile never uses the area or chase movement,
        // whatever its class.
        if (_isPathFollow)
        {
            // Example: speed 5 on a path of length 50 with a frame time of 0.02 s adds 0.002 to
            // the fraction.
            _currentLanePos += _stats.Speed / _currentPath.Length * Time.deltaTime;
            CachedTransform.position = _currentPath.GetPositionByPercentage(_currentLanePos).FromVector3D();
            // Faces a point 0.1 further along the path, so the projectile points down the lane.
            CachedTransform.LookAt(_currentPath.GetPositionByPercentage(_currentLanePos+0.1f).FromVector3D());
        }
        else if (_isAoe)
        {
            var direction = (_targetPosition - _currentlyPos).normalized;
            var deltaPos = direction * _stats.Speed * Time.deltaTime;
            _currentlyPos += deltaPos;
            CachedTransform.position = _currentlyPos;
        }
        else if (!_isAoe)
        {
            // Chases only while it has targets and the first target is alive; otherwise the object
            // is deactivated, not destroyed.
            if (_targets.Count > 0 && qm != null && qm.CurrentState != HeroStatus.Die) // target follow
            {
                var targetPos = qm.CachedTransform.position;
                var myPos = CachedTransform.position;
                var dir = targetPos - myPos;
                var deltaPos = dir.normalized * _stats.Speed * Time.deltaTime;
                _currentlyPos += deltaPos;
                CachedTransform.position = _currentlyPos;

                if (LookAtTarget)
                {
                    // Aims at half the hero's height instead of its feet.
                    targetPos.y += qm.HeroHeight / 2;
                    CachedTransform.LookAt(targetPos);
                }
            }
            else
                gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Depends on the projectile type id being present in the projectile stats table, or the lookup
    /// throws. If the owner is not among activeHeroes, the transform is not moved to a launch
    /// point.
    /// </summary>
    public virtual void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        UniqueId = arg.UniqueId;
        _stats = GameDataRepo.Repo_ProjectileStats[arg.ProjectileTypeId];

        {
            for (int i = 0; i < activeHeroes.Count; i++)
            {
                if (activeHeroes[i].UniqueID == arg.OwnerId)
                {
                    _owner = activeHeroes[i];
                    // Uses the owner's LaunchPoint when it has one, otherwise the owner's own
                    // position.
                    if (_owner.LaunchPoint != null)
                        _launchPoint = _owner.LaunchPoint.position;
                    else
                        _launchPoint = _owner.CachedTransform.position;
                    transform.position = _launchPoint;
                }
                if (arg.TargetIds != null && arg.TargetIds.Contains(activeHeroes[i].UniqueID))
                {
                    _targets.Add(activeHeroes[i]);
                }
            }
            if (arg.TargetIds != null && arg.TargetIds.Count > 0)
                qm = activeHeroes.Find(h => h.UniqueID == arg.TargetIds[0]);
        }

        _isPathFollow = arg.IsOnLane;
        // The area mode is chosen by exact matches on the stats' class string.
        _isAoe = _stats.Class.Equals("AoeProjectile") || _stats.Class.Equals("AoeTargetProjectile");

        if (_isPathFollow)
        {
            _laneIndex = arg.LaneIndex;
            foreach (var path in ClientBattleManager.Instance.Paths)
            {
                if (path.PlayerIndex == arg.PlayerIndex && path.LaneIndex == _laneIndex)
                {
                    _currentPath = path;
                    // A lane projectile starts at the owner's current lane position, so it leaves
                    // from where the owner stands on the lane.
                    if (_owner != null)
                        _currentLanePos = _owner.CurrentPosition;
                    break;
                }
            }
        }
        else if (_isAoe)
        {
            if (arg.TargetIds != null && arg.TargetIds.Count > 0)
            {
                var hero = activeHeroes.Find(h => h.UniqueID == arg.TargetIds[0]);
                // Prefers the live position of the target hero, and falls back to the position the
                // server sent when that hero is not active.
                if (hero != null)
                    _targetPosition = hero.CachedTransform.position;
                else
                    _targetPosition = arg.TargetPosition.FromVector3D();

                if (LookAtTarget)
                    CachedTransform.LookAt(_targetPosition);
            }
            else
            {
                // With no targets, it flies MaxTravelDist along the owner's forward vector; this
                // branch needs the owner to have been found.
                _targetPosition = _owner.CachedTransform.position + _owner.CachedTransform.forward * _stats.MaxTravelDist;
                CachedTransform.rotation = Quaternion.LookRotation(_owner.CurrentDirection);
            }
        }
        // Seeds the per-frame integration with the launch position set above.
        _currentlyPos = transform.position;
    }

    public int UniqueId { get; set; }

    public void ServerUpdate(BattleProjectileUpdateEventArgs arg)
    {
        HandleServerUpdate(arg);
    }

    protected virtual void HandleServerUpdate(BattleProjectileUpdateEventArgs arg)
    {
        // Updates the lane fraction too, so lane movement continues from the server's value.
        _currentLanePos = arg.Position;
        if (CachedTransform != null)
        {
            CachedTransform.position = arg.Position3D.FromVector3D();
            _currentlyPos = CachedTransform.position;
        }
    }

    public virtual void ServerRemove()
    {
        _pendingRemove = true;
        Destroy(gameObject, DestroyDelay);
    }

    public virtual void OnHit(BattleProjectileHitEventArgs args)
    {
        if (!string.IsNullOrEmpty(_stats.OnHitSound))
        {
            UIActionSoundCommand.PlaySoundByAudioIDWithTrans(_stats.OnHitSound, CachedTransform);
        }
    }
}

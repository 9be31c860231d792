/*
 * Places a lane trap on the client from spawn data sent by the server. Spawn resolves the trap
 * stats and owner, puts the trap at the server's world position, and hides its mesh from players
 * other than the owner when the trap is invisible. It faces the trap down its lane by looking at a
 * point further along the lane path. Server updates then only move the trap, and ServerRemove
 * destroys it at once.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.BattleLogic.Traps;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using UnityEngine;

public class ClientTrap : MonoBehaviour
{
    private ClientHero _owner;
    public byte LaneIndex { get; set; }
    private TrapInfo _stats;
    private ITrap _trap;
    private int _playerIndex;

    public GameObject Mesh;
    public bool UseLaneLookAt = true;
    public int UniqueId { get; set; }
    /// <summary>
    /// The trap id must be a key of TrapsDict, and the owner must be among activeHeroes, because
    /// the invisibility check reads the owner.
    /// </summary>
    public void Spawn(BattleTrapSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        UniqueId = arg.UniqueId;
        LaneIndex = arg.LaneIndex;
        _playerIndex = arg.PlayerIndex;
        _stats = ClientBattleManager.TrapsDict[arg.TrapId];

        for (int i = 0; i < activeHeroes.Count; i++)
        {
            if (activeHeroes[i].UniqueID == arg.OwnerId)
            {
                _owner = activeHeroes[i];
            }
        }
        transform.position = arg.WorldPos.FromVector3D();

        // An invisible trap is hidden only for clients whose player index differs from the owner's
        // player number; the owner still sees it.
        if (_stats.Invisible && ClientBattleManager.Instance.MyIndex != _owner.PlayerNo)
        {
            if (Mesh != null)
            {
                Mesh.SetActive(false);
            }
        }

        if (UseLaneLookAt)
        {
            // The lane is matched on both player index and lane index; when none matches, the trap
            // keeps its default rotation.
            PathInfo currentPath = null;
            foreach (var path in ClientBattleManager.Instance.Paths)
            {
                if (path.PlayerIndex == _playerIndex && path.LaneIndex == LaneIndex)
                {
                    currentPath = path;
                    break;
                }
            }
            if (currentPath != null)
            {
                var currentPos = currentPath.GetPercentageWithPosition(arg.WorldPos, 0.01f);
                // Looking at the point 0.1 further in path fraction aligns the trap with the lane
                // direction.
                var wp = currentPath.GetPositionByPercentage(currentPos + 0.1f).FromVector3D();
                transform.LookAt(wp);
            }
        }
    }

    /// <summary>
    /// Snaps refPos onto the nearest point of the trap's lane path, converting it to a path
    /// fraction and back, and faces down the lane when UseLaneLookAt is set. It does nothing when
    /// no lane matches.
    /// </summary>
    private void SetPosition(Vector3 refPos)
    {
        PathInfo currentPath = null;
        foreach (var path in ClientBattleManager.Instance.Paths)
        {
            if (path.PlayerIndex == _playerIndex && path.LaneIndex == LaneIndex)
            {
                currentPath = path;
                break;
            }
        }
        if (currentPath == null)
            return;

        var currentPos = currentPath.GetPercentageWithPosition(refPos.ToVector3D(), 0.01f);
        var p = currentPath.GetPositionByPercentage(currentPos).FromVector3D();
        transform.position = p;
        if (UseLaneLookAt)
        {
            var wp = currentPath.GetPositionByPercentage(currentPos + 0.1f).FromVector3D();
            transform.LookAt(wp);
        }
    }

    public void ServerUpdate(BattleTrapUpdateEventArgs args)
    {

        // Moves the trap without re-aiming it along the lane.
        transform.position = args.Position3D.FromVector3D();
    }

    public virtual void ServerRemove()
    {
        Destroy(gameObject);
    }
}

/*
 * Drives a tower hero whose look depends on the faction of the player who owns it. Spawn starts a
 * coroutine that checks once a frame until the match and the player exist. CheckFaction then reads
 * the team and faction, swaps in the faction mesh and effects, and hides the neutral mesh. The
 * same check runs again when the owning player index changes. Static events announce tower spawns
 * and faction changes with the faction and team index, and hits with nonzero damage flash the
 * tower's meshes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ClientTower : ClientHero
{
    public GameObject NeuTralMesh;
    public GameObject HeavenMesh;
    public GameObject HellMesh;
    public float HpBarSizeMultiplier = 2;
    public UIActionFXCommands HeavenFX;
    public UIActionFXCommands HellFX;
    public float Delay;
    public MeshFlash[] MeshFlashComponents;
    
    /// <summary>
    /// -1 is no real faction and marks "not resolved yet", so the first assignment always raises a
    /// change event.
    /// </summary>
    protected PrileTia.Nornelia.UserType.Faction _playerFaction = (PrileTia.Nornelia.UserType.Faction) (-1);
    /// <summary>
    /// Team of the owning player, which stays -1 until CheckFaction finds the player.
    /// </summary>
    protected int _teamIndex = -1;

    /// <summary>
    /// These static events are shared by all towers. Handlers receive the tower as sender and an
    /// array holding the faction, then the team index.
    /// </summary>
    public static event ClientHeroEventHandler TowerSpawnedEvent;
    public static event ClientHeroEventHandler FactionChangeEvent;

    public PrileTia.Nornelia.UserType.Faction PlayerFaction
    {
        get { return _playerFaction; }
        set
        {
            // Any change raises FactionChangeEvent, including the initial resolution from -1,
            // since TowerSpawnedEvent usually fires before the faction is resolved.
            if (_playerFaction != value && FactionChangeEvent != null)
            {
                FactionChangeEvent(this, new object[] { value, _teamIndex });
            }
            _playerFaction = value;
        }
    }

    public override void Spawn(PrileTia.Nornelia.BattleLogic.BattleHeroSpawnSucceedEventArgs arg)
    {
        base.Spawn(arg);
        StartCoroutine(CheckFactionLoop(arg.PlayerIndex));
        if (Hud != null)
        {
            Hud.transform.localScale = Hud.transform.localScale * HpBarSizeMultiplier;
        }
        // Places the tower on its path at the percentage worked out from its current scene
        // position.
        SetPosition(CurrentPath.GetPercentageWithPosition(VectorUtil.ToVector3D(transform.position), 0.01f));
        if (TowerSpawnedEvent != null)
        {
            TowerSpawnedEvent(this, new object[] { this._playerFaction, this._teamIndex });
        }
    }

    public override void PlayerIndexChanged(PrileTia.Nornelia.BattleLogic.BattleHeroPlayerIndexChangedArgs args)
    {
        base.PlayerIndexChanged(args);
        CheckFaction(args.NewPlayerIndex);
    }

    void CheckFaction(int playerIndex)
    {
        if (ClientBattleManager.Instance.CurMatch != null)
        {
            var player = ClientBattleManager.Instance.CurMatch.GetPlayer(playerIndex);

            if (player != null)
            {
                _teamIndex = player.TeamIndex;
                // The faction comes from the player's first chosen hero.
                PlayerFaction = player.ChosenHeroes[0].Faction;
            }
        }

        switch (_playerFaction)
        {
            case PrileTia.Nornelia.UserType.Faction.Heaven:
                if (HeavenMesh != null)
                {
                    // The coroutine is started by method name, so renaming ShowMesh stops the mesh
                    // from appearing. The mesh shows only after Delay seconds.
                    StartCoroutine("ShowMesh", HeavenMesh);
                    HellMesh.gameObject.SetActive(false);
                    HeavenFX.Play();
                }
                break;
            case PrileTia.Nornelia.UserType.Faction.Hell:
                if (HellMesh != null)
                {
                    StartCoroutine("ShowMesh", HellMesh);
                    HeavenMesh.gameObject.SetActive(false);
                    HellFX.Play();
                }
                break;
        }

        // The neutral mesh is hidden even when the faction is still unresolved and neither case
        // above ran.
        if (NeuTralMesh != null)
        {
            NeuTralMesh.gameObject.SetActive(false);
        }


        foreach (var meshFlashComponent in MeshFlashComponents)
        {
            meshFlashComponent.RestoreTexture();
        }
    }
    public IEnumerator CheckFactionLoop(int playerIndex)
    {
        for (;;)
        {
            // Waits one frame before each check, so the first check comes a frame after Spawn.
            yield return 0;
            if (ClientBattleManager.Instance.CurMatch == null)
            {
                continue;
            }
            Debug.Log("passed first check");
            var player = ClientBattleManager.Instance.CurMatch.GetPlayer(playerIndex);
            if (player == null)
            {
                continue;
            }
            Debug.Log("passed second check");
            CheckFaction(playerIndex);
            // Stops after one successful check, and later owner changes come through
            // PlayerIndexChanged.
            break;
        }
    }

    public IEnumerator ShowMesh(GameObject mesh)
    {
        yield return new WaitForSeconds(Delay);
        mesh.gameObject.SetActive(true);
    }

    public override void OnHit(PrileTia.Nornelia.BattleLogic.BattleHeroHitEventArgs args)
    {
        base.OnHit(args);
        if (args.Damage != 0)
        {
            foreach (var meshFlashComponent in MeshFlashComponents)
            {
                meshFlashComponent.Flash();
            }
        }
    }
}

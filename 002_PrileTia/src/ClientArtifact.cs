/*
 * Drives the on-field visuals of one player's lane artifact. Init picks a faction mesh and its
 * effects once, caches the mesh's main texture, then subscribes to battle events. Artifact-hit
 * events that match this lane and player play an explosion, show floating damage text, start a
 * blinking texture coroutine and raise a UI event. Spawn and removal events for heroes whose id
 * equals GuardId change a shared counter, which starts GuardFx on the first guard and stops it
 * when the count returns to zero. OnDestroy removes the same handlers and stops coroutines.
 */
using System.Collections;
using PrileTia.Nornelia.BattleLogic;
using UnityEngine;

public class ClientArtifact : MonoBehaviour 
{
	public int ArtifactHitEventID = 68;

	private int _laneIndex;
	private int _playerIndex;
	
	private bool _isDamageFlashing;
	private Texture _meshTexture;
	public ParticleSystem Explosion;
	public ParticleSystem HeavenFX; 
	public ParticleSystem HellFX;
	public SkinnedMeshRenderer HeavenMesh;
	public SkinnedMeshRenderer HellMesh;
	public bool HideMesh;

	public int GuardId;
	public UIActionFXCommands GuardFx;

	private Transform _cachedTransform;
	private SkinnedMeshRenderer _mesh;

	private int GuardCount;
	private bool _initDone;
	/// <summary>
	/// Cache components
	/// </summary>
	private void Awake()
	{
		_cachedTransform = gameObject.GetComponent<Transform>();
	}
	
	public void Init(int laneIndex, int playerIndex)
	{
		// The _initDone guard keeps repeated calls from subscribing the handlers twice, which
		// would double every reaction; the first call's lane and player stay in effect.
		if (_initDone) return;
		_initDone = true;		
		_laneIndex = laneIndex;
		_playerIndex = playerIndex;
		
		_mesh = null;
		if (HeavenMesh != null)
		{
			HeavenMesh.gameObject.SetActive(false);
			HeavenFX.gameObject.SetActive(false);
		}
		if (HellMesh != null)
		{
			HellMesh.gameObject.SetActive(false);
			HellFX.gameObject.SetActive(false);
		}

		// Heaven is the default when no faction can be read. In single player the faction comes
		// from the player's first chosen hero; otherwise it comes from the local deck or the
		// opponent deck, depending on whether playerIndex is this client's index.
		PrileTia.Nornelia.UserType.Faction playerfaction = PrileTia.Nornelia.UserType.Faction.Heaven;
		if (ClientBattleManager.IsSinglePlayer && ClientBattleManager.Instance.CurMatch != null)
		{
			var player = ClientBattleManager.Instance.CurMatch.GetPlayer(_playerIndex);
			if(player != null) 
				playerfaction = player.ChosenHeroes[0].Faction;
		}

		if (!ClientBattleManager.IsSinglePlayer)
		{
			if (ClientBattleManager.Instance.MyIndex == playerIndex)
			{
				playerfaction = GameManager.GetSelectedDeck().Faction;
			}
			else
			{
				playerfaction = GameManager.GetOpponentDeck().Faction;				
			}
		}

		switch (playerfaction)
		{
			case PrileTia.Nornelia.UserType.Faction.Heaven:
				if (HeavenMesh != null)
				{
					_mesh = HeavenMesh;
					HeavenMesh.gameObject.SetActive(!HideMesh && true);
					HeavenFX.gameObject.SetActive(!HideMesh && true);
				}
				break;
			case PrileTia.Nornelia.UserType.Faction.Hell:
				if (HellMesh != null)
				{
					_mesh = HellMesh;
					HellMesh.gameObject.SetActive(!HideMesh && true);
					HellFX.gameObject.SetActive(!HideMesh && true);
				}
				break;
		}

		if (_mesh != null)
		{
			// The texture is cached so that DamageFlash and RestoreMeshTexture can put it back
			// after blanking the main texture.
			_meshTexture = _mesh.material.mainTexture;
		}
		
		ClientBattleManager.BattleArtifactHit += ClientBattleManagerOnBattleArtifactHit;
		ClientBattleManager.BattleHeroSpawnSucceed += OnHeroSpawned;
		ClientHero.RemoveEvent += onHeroRemove;
	}

	public void onHeroRemove(ClientHero hero , object parm)
	{
		if (hero != null && hero.Stats != null 
			&& hero.Stats.HeroId == GuardId 
			&& hero.PlayerNo == _playerIndex)
		{
			// Only guards owned by this artifact's player change the count, and GuardFx stops when
			// the last one leaves.
			GuardCount--;

			if (GuardCount == 0 )
			{
				GuardFx.Stop();
			}
		}
	}

	public void OnHeroSpawned(object sender, BattleHeroSpawnSucceedEventArgs args)
	{
		if (args.HeroId == GuardId && args.PlayerIndex == _playerIndex)
		{
			if (GuardCount == 0 )
			{
				GuardFx.Play();
			}

			GuardCount++;
		}
	}
	public void OnDestroy()
	{		
		ClientBattleManager.BattleArtifactHit -= ClientBattleManagerOnBattleArtifactHit;
		ClientBattleManager.BattleHeroSpawnSucceed -= OnHeroSpawned;
		ClientHero.RemoveEvent -= onHeroRemove;
		StopAllCoroutines();
	}		
	private void ClientBattleManagerOnBattleArtifactHit(object sender, BattleArtifactHitEventArgs arg)
	{
		if (arg.LaneIndex == _laneIndex && arg.PlayerIndex == _playerIndex)
		{
			Explosion.Play();
			if (arg.Damage != 0)
			{
				FloatingText.SetText(arg.Damage, _cachedTransform.position, Color.white, 1.0f);
				// _isDamageFlashing keeps a second hit from starting an overlapping flash while
				// one is still running.
				if (!HideMesh && !_isDamageFlashing)
				{
					StartCoroutine("DamageFlash", 0.2f);					
				}
			}
			UIRaiseEventByUID.RaiseEventByUID(ArtifactHitEventID, _playerIndex, null);
		}
	}

	private IEnumerator DamageFlash(float duration)
	{
		if(_mesh == null)
			yield break;

		_isDamageFlashing = true;

		_mesh.material.SetTexture("_MainTex", null);

		float start = Time.time;
		// With duration 0.2, each toggle waits about 0.067 seconds, so the loop runs roughly three
		// times: blank, textured, blank.
		float flashInteral = duration / 3.0f;
		bool doFlash = false; 
		while (Time.time - start < duration)
		{
			doFlash = !doFlash;
			_mesh.material.SetTexture("_MainTex", doFlash ? null : _meshTexture);
			yield return new WaitForSeconds(flashInteral);                
		}       
                
		// If the last toggle left the texture blank, it is restored so the mesh does not stay
		// blank.
		if (doFlash)
		{
			RestoreMeshTexture();
		}
                
		_isDamageFlashing = false;
		yield return null;
	}

	private void RestoreMeshTexture()
	{
		if (_mesh != null)
		{
			_mesh.material.SetTexture("_MainTex", _meshTexture);
		}		
	}
}

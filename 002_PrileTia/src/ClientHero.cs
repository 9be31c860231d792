/*
 * Drives the on-screen form of one battle hero from server event calls such as Spawn,
 * ServerUpdate, ChangeState, OnHit, ApplySkillEffect, RemoveSkillEffect and ServerRemove. The hero
 * sits on a lane path, and its place is held as CurrentPosition, a fraction of the path's length.
 * Awake caches the transform and animators. Start gathers meshes, materials, textures and shaders,
 * then replays skill-effect events that arrived before it ran. Between server updates, Update
 * moves the hero by _currentSpeed times _speedMultiplier per second. ChangeState picks the
 * animation trigger and sets the speed for each state, and static events tell listeners about
 * animation changes, removal and owner changes.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Domain.Enum;
using DG.Tweening;

public class ClientHero : MonoBehaviour {
	/// <summary>
	/// Signature of the static events; parm is the trigger name for AnimChangeEvent and null for
	/// the other events.
	/// </summary>
	public delegate void ClientHeroEventHandler(ClientHero hero, object parm);
	public ushort UniqueID;
	public int PlayerNo {
		get {
			return _playerNo;
		}
		// Recolors the ring when one exists: player 0 gets cyan and any other index gets red.
		set {
			_playerNo = value;
			if (Ring != null) {
				Color c = _playerNo == 0 ? Color.cyan : Color.red;
				Ring.setColor(c);
			}
		}
	}
	/// <summary>
	/// Lane index; together with PlayerNo it selects the path from
	/// ClientBattleManager.Instance.Paths.
	/// </summary>
	public byte PathIndex {get;set;}
	public int Health {get;set;}
	public Transform CachedTransform {get;set;}
	public PathInfo CurrentPath {get;set;}
	public HeroStats Stats {
		get {return _stats;}
	}
	public HeroStatus CurrentState {
		get {return _state;}
	}
	public HeroRing Ring {get;set;}
	public HeroHud Hud {get;set;}
	/// <summary>
	/// Set by OnHit when a blow takes Health to zero or below; ServerRemove reads it to fling the
	/// body.
	/// </summary>
	protected FinalHitData FinalHit {
		get {return _finalHit;}
	}

	public static event ClientHeroEventHandler AnimChangeEvent;
	public static event ClientHeroEventHandler RemoveEvent;
	public static event ClientHeroEventHandler PlayerIndexChangedEvent;

	protected HeroStatus _state;
	/// <summary>
	/// Child animators minus those listed in NonHeroAnimator; most animation calls in this class
	/// target only these.
	/// </summary>
	protected Animator[] _animator;
	protected HeroStats _stats;
	/// <summary>
	/// Path fraction per second, found as world speed divided by path length; a negative value
	/// moves the hero back along the path.
	/// </summary>
	protected float _currentSpeed;
	/// <summary>
	/// Product of skill-effect speed multipliers; RemoveSkillEffect overwrites it with the server's
	/// value.
	/// </summary>
	protected float _speedMultiplier;
	protected int _currentAtkIndex;
	int _playerNo;
	public float HeroHeight;
	public bool IgnoreAttackDirection;
	/// <summary>
	/// Remembered so the next PlayAnim can reset it before setting a new trigger.
	/// </summary>
	string _currentAnimTrigger;
	bool _isCombo;
	/// <summary>
	/// Keeps a second damage flash from starting while one is running.
	/// </summary>
	bool _isDamageFlashing;
	public bool IgnorePhysics = true;

	[SerializeField] private float _explosionRadius = 30f;

	public Transform LaunchPoint;
	public bool IsCloneHero {get;set;}
	protected SkinnedMeshRenderer[] _skin;
	/// <summary>
	/// Holds per-renderer material instances indexed like _skin, so tints change only this hero.
	/// </summary>
	protected List<Material> _materials;
	Texture[] _skinMeshTextures;


	ComboInfo _comboStats;
	/// <summary>
	/// Color of each material at Start, in the same order as _materials.
	/// </summary>
	protected List<Color> _origialMatColors;
	
	protected ParticleSystem[] _particle;
	protected FX_PlaneSpriteAnim[] _plane;
	private Shader[] _originalShaders;
	public List<Animator> NonHeroAnimator = new List<Animator>();
	public List<GameObject> HeroMeshObjects = new List<GameObject>();
	/// <summary>
	/// One entry per effect type; a repeat of the same type replaces its stats and keeps any
	/// registered FX object.
	/// </summary>
	private Dictionary<BattleSkillEffectType, ActiveSkillEffectData> _activeSkillEffect = new Dictionary<BattleSkillEffectType, ActiveSkillEffectData>();
	/// <summary>
	/// Events that arrive before Start has gathered materials are queued here and replayed at the
	/// end of Start.
	/// </summary>
	private List<BattleEffectAppliedEventArgs> _pendingSkillEffectApplication =  new List<BattleEffectAppliedEventArgs>();
	private List<BattleEffectRemovedEventArgs> _pendingSkillEffectRemoval = new List<BattleEffectRemovedEventArgs>();

	FinalHitData _finalHit;
	bool _startRan = false;

	public bool UseHeroHeightForHpBar = true;
	public Vector2 HpBarScaleMultiplier = new Vector2(1f, 2f);

	private FX_BlinkMesh _blinkMeshFX;

	public Transform HPPoint;
	public Transform FxHolder;
	public UIActionFXCommands[] SkillParticleEffect;
	public bool KeepPlayingAnimWhileStunned;
	public bool InitHealthBar = true;

	/// <summary>
	/// Runs before Start, so _animator is ready for ChangeState calls made from Spawn.
	/// </summary>
	private void Awake(){
		CachedTransform = transform;
		
		List<Animator> tmpList = new List<Animator>();
		tmpList.AddRange(GetComponentsInChildren<Animator>());
		// Except removes only the animators that are already in NonHeroAnimator when Awake runs.
		_animator = tmpList.Except(NonHeroAnimator).ToArray();

		_blinkMeshFX = GetComponentInChildren<FX_BlinkMesh>();
	}
	
	// Use this for initialization
	protected virtual void Start () {

		// Renderer.material gives each renderer its own material instance, so color and texture
		// changes stay on this hero.
		if (_skin == null) {
			
			var tmpSkinList = new List<SkinnedMeshRenderer>();
			foreach (var item in HeroMeshObjects) {
				tmpSkinList.AddRange(item.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}

			_skin = tmpSkinList.ToArray();

			_materials = new List<Material>(_skin.Length);
			_origialMatColors = new List<Color>(_skin.Length);
			
			_skinMeshTextures = new Texture[_skin.Length];
			for (int i = 0; i < _skin.Length; i++) {
				_materials.Add(_skin[i].material);
				// A material without _Color is recorded as white so the list stays aligned with
				// _materials.
				_origialMatColors.Add(_materials[i].HasProperty("_Color") ? _materials[i].GetColor("_Color") : Color.white);
				_skinMeshTextures[i] = _materials[i].mainTexture;
			}
		}
		

		// Shaders are saved so ApplyMedusaPetrify can swap in grayscale and later restore each
		// material by index.
		if (_originalShaders == null) {
			_originalShaders = new Shader[_materials.Count];
			for (int i = 0; i < _materials.Count; i++) {
				var mat = _materials[i];
				_originalShaders[i] = mat.shader;
			}
		}
		
		// Clone heroes are tinted once here; RemoveSkillEffect uses the same clone color as its
		// default when it resets tints.
		if (IsCloneHero) {
			for (int i = 0; i < _materials.Count; i++) {
				if (_materials[i].HasProperty("_Color")) {
					_materials[i].SetColor("_Color", ClientBattleManager.Instance.CloneHeroColor);	
				}
			}
		}

		// The flag is set before the replay so ApplySkillEffect and RemoveSkillEffect act instead
		// of queuing again. All queued applications replay first, then all removals.
		_startRan = true;
		
		foreach (var item in _pendingSkillEffectApplication) {
			ApplySkillEffect(item);
		}
		
		foreach (var item in _pendingSkillEffectRemoval) {
			RemoveSkillEffect(item);
		}
		
		// StopParticle and PlayParticle use these arrays, so they need Start to have run.
		_particle = GetComponentsInChildren<ParticleSystem>();
		_plane = GetComponentsInChildren<FX_PlaneSpriteAnim>();
	}
	private void OnEnable() {
		GameManager.GamePauseEvent += OnPause;
	}

	private void OnDisable() {
		GameManager.GamePauseEvent -= OnPause;
	}

	void OnDestroy() {
		if (RemoveEvent != null) {
			RemoveEvent(this, null);
		}
		StopAllCoroutines();
	}

	/// <summary>
	/// While stunned, the animators stay off even after unpausing; ChangeState turns them back on
	/// when the stun ends.
	/// </summary>
	protected virtual void OnPause (object pause) {
		bool p = Convert.ToBoolean(pause);
		if (_animator != null) {
			foreach (var anim in _animator) {
				anim.enabled = !p && _state != HeroStatus.Stunned;
			}
		}
	}

	// Update is called once per frame
	void Update () {
		// Stunned and dying heroes are not moved locally; only server updates or tweens move them.
		if (ClientBattleManager.Instance.IsPaused) {
			return;
		}

		if (CurrentPath != null && _state != HeroStatus.Stunned && _state != HeroStatus.Dying) {
			// A launching hero with no forward speed gets zero look-ahead, so SetPosition keeps
			// the attack facing. Example: Speed 5 on a path of length 100 gives 0.05 per second;
			// at multiplier 0.5 and deltaTime 0.02 the hero advances 0.0005.
			float lookAhead = _state != HeroStatus.Launching || _currentSpeed * _speedMultiplier > 0f ? 0.1f : 0f;
			SetPosition(CurrentPosition + _currentSpeed * _speedMultiplier * Time.deltaTime, lookAhead);
		}
	}

	/// <summary>
	/// The PlayerNo setter recolors the ring. The path is then swapped to the new owner's path in
	/// the same lane.
	/// </summary>
	public virtual void PlayerIndexChanged (BattleHeroPlayerIndexChangedArgs args) {
		PlayerNo = args.NewPlayerIndex;

		var tmpPath = ClientBattleManager.Instance.Paths.FirstOrDefault((p) => {return p.PlayerIndex == PlayerNo && p.LaneIndex == PathIndex;});
		if (tmpPath != null && CurrentPath != null) {
			// World speed is kept across the swap. Example: 0.05 on a path of length 100 is 5
			// units per second, which becomes 0.0625 on a path of length 80.
			float prevSpd = _currentSpeed * CurrentPath.Length;
			CurrentPath = tmpPath;
			_currentSpeed = prevSpd / tmpPath.Length;
			// The current world position is projected onto the new path so the hero does not jump.
			SetPosition(tmpPath.GetPercentageWithPosition(CachedTransform.position.ToVector3D(), 0.01f), 0.1f);
		}

		if (PlayerIndexChangedEvent != null) {
			PlayerIndexChangedEvent(this, null);
		}
	}

	/// <summary>
	/// Ring is looked up only after PlayerNo is set, so its color is applied here as well.
	/// _originalPlayerIndex lets ChangeState restore the owner's lane on death.
	/// </summary>
	public virtual void Spawn (BattleHeroSpawnSucceedEventArgs arg) {
		UniqueID = arg.UniqueId;
		PlayerNo = arg.PlayerIndex;
		PathIndex = arg.LaneIndex;
		_originalPlayerIndex = PlayerNo;

		_stats = ClientBattleManager.HeroesDict[arg.HeroId];

		Ring = GetComponentInChildren<HeroRing>();
		if (Ring != null) {
			Color c = arg.PlayerIndex == 0 ? Color.cyan : Color.red;
			Ring.setColor(c);
		}
		SetupHeroBar();

		foreach (var c in ClientBattleManager.Instance.Paths) {
			if (c.PlayerIndex == arg.PlayerIndex && c.LaneIndex == arg.LaneIndex) {
				CurrentPath = c;
				break;
			}
		}
		// Heroes with a SpawnClass get no lane speed here; ChangeState sets the speed when they
		// enter Moving.
		if (CurrentPath != null && string.IsNullOrEmpty(_stats.SpawnClass)) {
			_currentSpeed = _stats.Speed/CurrentPath.Length;
		}
		
		_speedMultiplier = 1f;

		_isCombo = arg.IsCombo;

		_attackSpeedMultiplier = 1f;
		
		if (_isCombo) {
			
			_comboStats = GameDataRepo.Repo_ComboInfo[arg.ComboId];
			// A world-position combo is placed exactly where the server says, and its path
			// fraction is derived from that point.
			if (_comboStats.UseWorldPos) {
				CachedTransform.position = arg.Position.FromVector3D();
				if (CurrentPath != null) {
					CurrentPosition = CurrentPath.GetPercentageWithPosition(arg.Position, 0.01f);
				}
			} else {
				// An ArtifactGuardSpawn starts at the artifact marker for its owner and lane. The
				// marker is measured on the opponent's path of the same lane (opponent index 1 -
				// PlayerIndex), and that point is mapped back onto this hero's path.
				if (!string.IsNullOrEmpty(_stats.SpawnClass) && _stats.SpawnClass.Equals("ArtifactGuardSpawn")){
					var mines = GameObject.FindObjectsOfType<ArtifactMarker>();
					var myMine = mines.FirstOrDefault(a=> a.PlayerIndex == arg.PlayerIndex && a.LaneIndex == arg.LaneIndex);
					var opponentPath = ClientBattleManager.Instance.Paths.FirstOrDefault(p=>p.PlayerIndex == 1-arg.PlayerIndex && p.LaneIndex == arg.LaneIndex);
					if (myMine != null && opponentPath != null) {
						var modifiedPercentage =opponentPath.GetPercentageWithPositionReversed(myMine.transform.position.ToVector3D(), 0.01f);
						SetPosition(CurrentPath.GetPercentageWithPositionReversed(opponentPath.GetPositionByPercentage(modifiedPercentage), 0.01f));
					}
				}
				else{
					SetPosition(0f);
				}
			}

			
			
		} else if (arg.Position != Vector3D.Zero) {
			CachedTransform.position = arg.Position.FromVector3D();
			if (CurrentPath != null) {
				CurrentPosition = CurrentPath.GetPercentageWithPosition(arg.Position, 0.01f);
			}
		} else {
			SetPosition(0f);
		}
		
		// Start reads this flag for the clone tint, so the tint depends on Spawn running before
		// Start.
		IsCloneHero = arg.IsClone;

		// LanePos is the position just set, so the SetPosition inside ChangeState keeps the hero
		// where it is.
		ChangeState(new BattleHeroStateChangeEventArgs() {CurrentState = arg.State, LanePos = CurrentPosition});
	}

	/// <summary>
	/// Health above 4000 scales the bar by 2.5, 2000 or more by 2, 1000 or more by 1.5, and less
	/// leaves it unchanged. Example: the default (1, 2) at Health 2500 becomes (2, 4), which then
	/// multiplies the HUD's local x and y scale.
	/// </summary>
	protected virtual void SetupHeroBar () {

		if (Hud == null) {
			Hud = HeroHud.GetHud(this);
		}
		
		if (Hud != null) {
			if (Health > 4000) {
				HpBarScaleMultiplier *= 2.5f;
			} else if (Health >= 2000) {
				HpBarScaleMultiplier *= 2f;
			} else if (Health >= 1000) {
				HpBarScaleMultiplier *= 1.5f;
			}
			Hud.transform.localScale = new Vector3(Hud.transform.localScale.x * HpBarScaleMultiplier.x, Hud.transform.localScale.y * HpBarScaleMultiplier.y, Hud.transform.localScale.z);
		}
	}
	
	/// <summary>
	/// dist is a path fraction. When CurrentPath was cleared (ServerUpdate does this on a lane or
	/// owner change), it is looked up again from PlayerNo and PathIndex.
	/// </summary>
	public virtual void SetPosition (float dist, float lookAhead = .1f) {
		if (CachedTransform == null) {
			return;
		}
		
		if (CurrentPath == null) {
			foreach (var c in ClientBattleManager.Instance.Paths) {
				if (c.PlayerIndex == PlayerNo && c.LaneIndex == PathIndex) {
					CurrentPath = c;
					break;
				}
			}
		}
		if (CurrentPath != null) {
			var pos01 = CurrentPath.GetPositionByPercentage(dist).FromVector3D();
			// The look target lies lookAhead further along the path in the direction of travel;
			// Mathf.Sign returns 1 for zero, so a stopped hero looks forward.
			var look01 = CurrentPath.GetPositionByPercentage(dist + (Mathf.Sign(_currentSpeed * _speedMultiplier) * lookAhead)).FromVector3D();
			CachedTransform.position = pos01;
			// World-position combos keep the facing the server gave them, and a zero lookAhead
			// also skips the rotation.
			if (!_isCombo || (_isCombo && !_comboStats.UseWorldPos)) {
				if (lookAhead > 0) {
					CachedTransform.LookAt(look01);
				}
			}
		}
		// CurrentPosition is stored even when no path was found, so Update keeps counting from it.
		CurrentPosition = dist;
	}

	public void SetOwnerPosition (float dist) {
	}

	public float CurrentPosition {get;set;}

	public Vector3 CurrentDirection {get;set;}

	public byte AttackIndex {get;set;}

	/// <summary>
	/// Server position is authoritative and replaces the locally extrapolated one, except while
	/// dying. Health is copied in every case.
	/// </summary>
	public virtual void ServerUpdate (BattleHeroUpdateEventArgs arg) {
			if (arg.PlayerIndex != PlayerNo || arg.LaneIndex != PathIndex) {
				CurrentPath = null;
				PlayerNo = arg.PlayerIndex;
				PathIndex = arg.LaneIndex;
			}
			if (arg.CurrentState != HeroStatus.Dying) {
				float lookAhead = _state != HeroStatus.Launching || Mathf.Abs(_currentSpeed * _speedMultiplier) > Mathf.Epsilon ? 0.1f : 0f;	
				SetPosition(arg.Position, lookAhead);

				if (!IgnoreAttackDirection) {
					// Server direction sets the facing only for combos or a launch with no speed,
					// the cases where SetPosition leaves rotation alone.
					if (_isCombo || (_state == HeroStatus.Launching && Math.Abs(_currentSpeed * _speedMultiplier) < Mathf.Epsilon)) {
						if (arg.Direction != Vector3D.Zero) {
							CachedTransform.rotation = Quaternion.LookRotation(arg.Direction.Unit().FromVector3D());
						}
					}
				}
			}
		Health = arg.CurrentHealth;
	}
	/// <summary>
	/// Restarts each hero animator's current layer-0 state from time zero.
	/// </summary>
	public virtual void ServerResetAnim(BattleHeroResetAnimEventArgs arg){
		foreach(var anim in _animator){
			anim.Play(anim.GetCurrentAnimatorStateInfo(0).nameHash, -1, 0f);
		}
	}

	#region SkillEffect
	/// <summary>
	/// The effect's stats come from the origin hero's skill and effect indexes; indexes out of
	/// range drop the event. attacker is null when that hero is no longer active.
	/// </summary>
	public void ApplySkillEffect(BattleEffectAppliedEventArgs args) {
		if (!_startRan) {
			_pendingSkillEffectApplication.Add(args);
			return;
		}

		var attacker = ClientBattleManager.Instance.ActiveHeroes.Find((h)=> { return h.UniqueID == args.AttackerUniqueId; });
		var attackerStats = ClientBattleManager.HeroesDict[args.OriginHeroId];
		if (args.OriginAttackIndex >= attackerStats.Skills.Count || args.OriginEffectIndex >= attackerStats.Skills[args.OriginAttackIndex].Effects.Count) {
			return;
		}
		var attackerSkillEffect = attackerStats.Skills[args.OriginAttackIndex].Effects[args.OriginEffectIndex];
		BattleSkillEffectType type = attackerSkillEffect.Type;
		// An entry may already exist from RegisterSkillEffectFxObj; only Stats is replaced so its
		// FxObj survives.
		if (_activeSkillEffect.ContainsKey(type)) {
			if (_activeSkillEffect[type] == null) {
				_activeSkillEffect[type] = new ActiveSkillEffectData() { Stats = attackerSkillEffect };
			} else {
				_activeSkillEffect[type].Stats = attackerSkillEffect;
			}
		} else {
			_activeSkillEffect[type] = new ActiveSkillEffectData() { Stats = attackerSkillEffect };
		}
		UIActionSoundCommand.PlaySoundByAudioIDWithTrans(attackerSkillEffect.OnHitSound, CachedTransform);
		
		switch (type) {
			case BattleSkillEffectType.CloneMedusa:
			case BattleSkillEffectType.Conversion:
				// ApplyMedusaPetrify acts only when a CloneMedusa entry exists, so Conversion
				// turns gray only alongside one.
				ApplyMedusaPetrify(true);
				break;
			case BattleSkillEffectType.Silence:
				foreach (var anim in _animator) {
					anim.enabled =  false;
				}

				foreach (var anim in NonHeroAnimator) {
					anim.enabled =  false;
				}
				break;
			case BattleSkillEffectType.Fear:
				ApplyMedusaPetrify(false);
				// Multipliers stack by multiplication. Example: two 0.5 slows give 0.25.
				_speedMultiplier *= attackerSkillEffect.SpeedMultiplier;
				isFearEffect = true;
				break;
			case BattleSkillEffectType.MedusaPetrify:
				break;
			case BattleSkillEffectType.SpeedChange: {
					_speedMultiplier *= attackerSkillEffect.SpeedMultiplier;

					break;
				}
			case BattleSkillEffectType.Stun:
				_speedMultiplier *= attackerSkillEffect.SpeedMultiplier;

				break;
			
			case BattleSkillEffectType.OniChomp:
				StartCoroutine(HandleOniChomp(true, attackerSkillEffect));
				break;
			case BattleSkillEffectType.AidagaInvincibility:
				HideMesh();
				break;
				
			case BattleSkillEffectType.PullBackOnHit:
				ApplyPullSkillEffect(attacker, attackerSkillEffect);
				break;
			case BattleSkillEffectType.FreezeTimeByDuration:
				ApplyMedusaPetrify(false);
				ApplyStunSpinTween(attackerSkillEffect);
				break;
			case BattleSkillEffectType.PushBackByDistance:
				ApplyKnockBackSkillEffect(this, attackerSkillEffect);
				break;
			case BattleSkillEffectType.LockHPBar:
				break;
		}
		// Animator speed follows the new multiplier only when it differs from 1.
		if (_speedMultiplier != 1f) {
			ApplyAnimatorSpeed(CurrentState);
		}
		
		// Black means no tint. Otherwise every material with _Color takes the effect's color.
		if (_materials != null && attackerSkillEffect.HeroColor != Color3.black) {
			var c = attackerSkillEffect.HeroColor.FromColor3();
			for (int i = 0; i < _materials.Count; i++) {
				if (_materials[i].HasProperty("_Color")) {
					_materials[i].SetColor("_Color", c);
				}
			}
		}

		// Kept in application order so RemoveSkillEffect can restore the tint of the newest
		// remaining effect.
		_appliedSkillEffects.Add(attackerSkillEffect);
	}
	/// <summary>
	/// Undoes the type-specific change, drops the effect's entry and FX object, then recomputes the
	/// tint and speed.
	/// </summary>
	public void RemoveSkillEffect(BattleEffectRemovedEventArgs args) {
		if (!_startRan) {
			_pendingSkillEffectRemoval.Add(args);
			return;
		}

		switch (args.Type) {
			case BattleSkillEffectType.CloneMedusa:
			case BattleSkillEffectType.Conversion:
				ApplyMedusaPetrify(false);
				break;
			case BattleSkillEffectType.Silence:
				foreach (var anim in _animator) {
					anim.enabled =  true;
				}
				foreach (var anim in NonHeroAnimator) {
					anim.enabled =  true;
				}
				break;
			case BattleSkillEffectType.Fear:
				var fxArr = GetComponentsInChildren<OnHitFx>();
				isFearEffect = false;
				break;
			case BattleSkillEffectType.MedusaPetrify:
				
				break;
			case BattleSkillEffectType.Stun:
				
				break;
			case BattleSkillEffectType.OniChomp:
				StartCoroutine(HandleOniChomp(false, null));
				break;
			case BattleSkillEffectType.AidagaInvincibility:
				ShowMesh();
				break;
			case BattleSkillEffectType.PullBackOnHit:
				if (_pullSkillEffectTweener != null) {
					_pullSkillEffectTweener.Kill();
					_pullSkillEffectTweener = null;
				}
				break;
			case (BattleSkillEffectType.LockHPBar): {
					break;
				}
		}
		// Removing the OnHitFx tied to the entry ends the effect's visual even when no hit event
		// created it.
		if (_activeSkillEffect.ContainsKey(args.Type)) {
			var skillEffectFx = _activeSkillEffect[args.Type];
			_activeSkillEffect.Remove(args.Type);
			if (skillEffectFx.FxObj != null) {
				skillEffectFx.FxObj.GetComponent<OnHitFx>().Remove();
			}
		}
		if (_materials != null) {
			// The tint falls back to white, or to the clone color, unless a remaining effect
			// carries its own color.
			var defaultColor = Color.white;
			if (IsCloneHero) {
				defaultColor = ClientBattleManager.Instance.CloneHeroColor;
			}
			// Removes every applied effect of this type; the last one still listed decides the
			// tint.
			_appliedSkillEffects.RemoveAll((se) => { return se.Type == args.Type; });
			if (_appliedSkillEffects.Count > 0 && _appliedSkillEffects[_appliedSkillEffects.Count - 1].HeroColor != Color3.black) {
				defaultColor = _appliedSkillEffects[_appliedSkillEffects.Count - 1].HeroColor.FromColor3();
			}
			for (int i = 0; i < _materials.Count; i++) {
				if (_materials[i].HasProperty("_Color")) {
					_materials[i].SetColor("_Color", defaultColor);
				}
			}

			// The server's multiplier replaces the local product instead of dividing out the
			// removed effect.
			if (_speedMultiplier != args.SpeedMultiplier) {
				_speedMultiplier = args.SpeedMultiplier;
				ApplyAnimatorSpeed(CurrentState);
			}
		}
	}
	#endregion SkillEffect
	
	/// <summary>
	/// Launching is handled even when it repeats, so each new attack restarts its animation and
	/// speed. _state is updated only at the end, so checks inside still see the previous state.
	/// </summary>
	public virtual void ChangeState (BattleHeroStateChangeEventArgs args) {
		
		if (args.CurrentState != _state || args.CurrentState == HeroStatus.Launching) {
			
			string animTrigger = string.Empty;
			switch (args.CurrentState) {
				case HeroStatus.Spawning:
					animTrigger = _stats.SpawnAnim;
					break;
				case HeroStatus.Moving:
					animTrigger = _stats.MoveAnim;
					ApplyAnimatorSpeed(args.CurrentState);
					break;
				case HeroStatus.Launching:
					// AttackIndex picks the skill whose animation plays and whose class decides
					// the launch speed below.
					animTrigger = _stats.Skills[args.AttackIndex].AnimName;
					ApplyAnimatorSpeed(args.CurrentState);
					
					break;
				case HeroStatus.Dying:
					animTrigger = _stats.DeathAnim;
					// Unless the hero's stats forbid it, a converted hero dies on its original
					// owner's path, projected from its current world point.
					if (!Stats.NoResetPlayerIndexAfterDeath && _playerNo != _originalPlayerIndex) {
						_playerNo = _originalPlayerIndex;
						var p1 = ClientBattleManager.Instance.Paths.FirstOrDefault((p) => {return p.PlayerIndex == _playerNo && p.LaneIndex == PathIndex;});
						if (p1 != null) {
							CurrentPath = p1;
							SetPosition(p1.GetPercentageWithPosition(CachedTransform.position.ToVector3D(), 0.01f));
						}
					}
					
					break;
				case HeroStatus.Idle:
					animTrigger = _stats.IdleAnim;
					break;

				case HeroStatus.Stunned:
					// Animators freeze unless KeepPlayingAnimWhileStunned is set; skill particles
					// stop either way.
					if (!KeepPlayingAnimWhileStunned) {
						foreach (var anim in _animator) {
							anim.enabled = false;
						}
						foreach (var anim in NonHeroAnimator) {
							anim.enabled = false;
						}
					}
					StopSkillEffect();
					break;
			}


			// Any state other than Stunned turns the animators back on.
			if (args.CurrentState != HeroStatus.Stunned) {
				foreach (var anim in _animator) {
					anim.enabled = true;
				}
				foreach (var anim in NonHeroAnimator) {
					anim.enabled = true;
				}
			}

			// On leaving a stun, an animator already in the target state would ignore the trigger,
			// so ResetAnim replays that state from the start.
			if (args.CurrentState != HeroStatus.Stunned && _state == HeroStatus.Stunned) {
				ResetAnim(animTrigger);
			}

			if (!string.IsNullOrEmpty(animTrigger)) {
				PlayAnim(animTrigger);
			}
			
			SetPosition(args.LanePos);
			if (args.CurrentState != _state || args.CurrentState == HeroStatus.Launching) {
				// Launches, and deaths whose DeathClass is "Attack", take speed from the skill:
				// charge-like classes move forward at ChargeSpeed over path length, BackwardsRun
				// moves backward, and all others stand still.
				if (args.CurrentState == HeroStatus.Launching || (args.CurrentState == HeroStatus.Dying && !string.IsNullOrEmpty(Stats.DeathClass) && Stats.DeathClass.Equals("Attack"))){

					var atkInfo = _stats.Skills[args.AttackIndex];
					if (atkInfo.ClassName.Equals("Charge") || atkInfo.ClassName.Equals("Jump") || atkInfo.ClassName.Equals("ChargeOnDeath") || atkInfo.ClassName.Equals("EstelleCharge") || atkInfo.ClassName.Equals("SpawnCharge") || atkInfo.ClassName.Equals("Perseus_Pegasus_2Charge") || atkInfo.ClassName.Equals("LokiCharge") ) {
						_currentSpeed = atkInfo.ChargeSpeed/CurrentPath.Length;
					} else if (atkInfo.ClassName.Equals("BackwardsRun")){
						_currentSpeed = -atkInfo.ChargeSpeed/CurrentPath.Length;
					} else {
						_currentSpeed = 0f;
					}
					if (!IgnoreAttackDirection && args.Direction != Vector3D.Zero) {
						CachedTransform.rotation = Quaternion.LookRotation(args.Direction.FromVector3D());
					}
				} else if (args.CurrentState == HeroStatus.Moving) {
					// Moving uses the hero's base speed; every other state stops local movement.
					_currentSpeed = _stats.Speed/CurrentPath.Length;
				} else {
					_currentSpeed = 0f;
				}
			}
		}
		_state = args.CurrentState;
	}

	/// <summary>
	/// Only animators already in stateName are replayed from time zero; the others follow the
	/// trigger PlayAnim sets.
	/// </summary>
	protected virtual void ResetAnim (string stateName) {
		if (!string.IsNullOrEmpty (stateName)) {
			foreach(var anim in _animator) {
				if (anim.GetCurrentAnimatorStateInfo(0).IsName(stateName)) {
					anim.Play(stateName, 0,0f);
				}
			}
		}
	}
	/// <summary>
	/// The previous trigger is reset first so a trigger left unconsumed cannot fire a stale
	/// transition later.
	/// </summary>
	protected virtual void PlayAnim (string trigger) {
		if (!string.IsNullOrEmpty (_currentAnimTrigger)) {
			foreach(var anim in _animator) {
				anim.ResetTrigger(_currentAnimTrigger);
			}
		}
		_currentAnimTrigger = trigger;
		foreach(var anim in _animator) {
			anim.SetTrigger (trigger);
		}
		if (AnimChangeEvent != null) {
			AnimChangeEvent(this, trigger);
		}
	}
	private Tweener _pullSkillEffectTweener;
	private bool isFearEffect;

	protected float _attackSpeedMultiplier;
	private bool _appliedAttackSpeed;
	int _originalPlayerIndex;

	/// <summary>
	/// Damage is added to Health, so a loss is negative. Example: Health 30 and Damage -40 give
	/// -10, so the attacker's position and skill force are stored for ServerRemove.
	/// </summary>
	public virtual void OnHit (BattleHeroHitEventArgs args) {
		if (args.Damage != 0 && !_isDamageFlashing) {
			if (_blinkMeshFX != null) {
				// The blink component runs its own DamageFlash by name alongside this hero's.
				_blinkMeshFX.StartCoroutine("DamageFlash", 0.2f);
			}
			StartCoroutine("DamageFlash", 0.2f);
		}

		if (GameDataRepo.Repo_HeroStats.ContainsKey(args.AttackerHeroId)) {
			var attackSkillSetting = GameDataRepo.Repo_HeroStats[args.AttackerHeroId].Skills[args.AttackIndex];
			if (!string.IsNullOrEmpty(attackSkillSetting.OnHitSound)) {
				UIActionSoundCommand.PlaySoundByAudioIDWithTrans(attackSkillSetting.OnHitSound, CachedTransform);
			}

			if (Health + args.Damage <= 0 && args.AttackerUniqueId != 0 && attackSkillSetting.Force != null) {
				var attacker = ClientBattleManager.Instance.ActiveHeroes.Find((h)=> { return h.UniqueID == args.AttackerUniqueId; });
				if (attacker != null) {
					_finalHit = new FinalHitData() { AttackerPosition = attacker.CachedTransform.position, HitForce = attackSkillSetting.Force };
				}
			}
		}
	}
	
	/// <summary>
	/// Clears the main texture, then restores it on two ticks out of three, each tick lasting a
	/// third of duration. Example: 0.2 seconds gives ticks of about 0.067 seconds, with the texture
	/// blank on tick 3.
	/// </summary>
	IEnumerator DamageFlash (float duration) {
		if (_skin == null || _isDamageFlashing) {
			yield break;
		}
		_isDamageFlashing = true;
		
		for (int i = 0; i < _skin.Length; i++) {
			_skin[i].material.SetTexture("_MainTex", null);
		}
		
		float start = Time.time;
		
		float flashInteral = duration/3f;
		int doFlash = 0;
		while (Time.time - start < duration) {
			doFlash++;
			for (int i = 0; i < _skin.Length; i++) {
				_skin[i].material.SetTexture("_MainTex", doFlash % 3 == 0 ? null : _skinMeshTextures[i]);
			}
			yield return new WaitForSeconds(flashInteral);
		}

		// RestoreMeshTexture uses the textures saved in Start, so the mesh ends textured.
		RestoreMeshTexture();

		_isDamageFlashing = false;
		yield return null;
	}

	void RestoreMeshTexture () {
		for (int i = 0; i < _skin.Length; i++) {
			_skin[i].material.SetTexture("_MainTex", _skinMeshTextures[i]);
		}
	}

	protected virtual void HideMesh () {
		_doShowMesh(false);
	}

	protected virtual void ShowMesh () {
		_doShowMesh(true);
	}

	/// <summary>
	/// Hides or shows the skinned meshes, ring, HUD and FX holder together.
	/// </summary>
	protected virtual void _doShowMesh (bool show) {
		if (_skin != null) {
			for (int i = 0; i < _skin.Length; i++) {
				if (_skin[i] != null) {
					_skin[i].gameObject.SetActive(show);
				}
			}
		}


		if (Ring != null) {
			Ring.gameObject.SetActive(show);
		}
		if (Hud != null) {
			Hud.gameObject.SetActive(show);
		}
		if (FxHolder != null) {
			FxHolder.gameObject.SetActive(show);
		}
	}
	
	protected void StopParticle () {
		for (int i = 0; i < _particle.Length; i++) {
			if (_particle[i] != null) {
				_particle[i].Stop();	
			}
		}
		for (int i = 0; i < _plane.Length; i++) {
			if (_plane[i] != null) {
				_plane[i].Stop();
			}
		}
	}
	protected void PlayParticle () {
		for (int i = 0; i < _particle.Length; i++) {
			if (_particle[i] != null) {
				_particle[i].Play();
			}
		}
		for (int i = 0; i < _plane.Length; i++) {
			if (_plane[i] != null) {
				_plane[i].Play();
			}
		}
	}

	/// <summary>
	/// Applying waits the effect's Delay before hiding the mesh and stopping particles; removal
	/// shows and plays them at once.
	/// </summary>
	IEnumerator HandleOniChomp(bool isApplying, SkillEffectStats stats) {
		if (isApplying) {
			yield return new WaitForSeconds(stats.Delay);
			HideMesh();
			StopParticle();
		} else {
			ShowMesh();
			PlayParticle();
		}
	}
	
	/// <summary>
	/// StopAllCoroutines ends any flash or chomp in progress. Destroy waits for the death fling
	/// when one starts, and otherwise runs at once.
	/// </summary>
	public virtual void ServerRemove() {
		float delay = 0f;

		StopAllCoroutines();
		
		if (!IgnorePhysics && _finalHit != null && _finalHit.HitForce != null) {
			
				var hitf = _finalHit.HitForce;

				var rigidbody = GetComponent<Rigidbody>();
				var col = GetComponent<Collider>();
				
				if (hitf != null && rigidbody != null && col != null) {
					// The collider becomes solid and the 0.38-second fling starts. The texture is
					// restored because a flash may have been cut off, and the animators freeze so
					// the pose holds during the fling.
					col.isTrigger = false;
					delay = .38f;

					StartCoroutine(MoveAfterDeath(hitf.ForceMagnitude, delay));
					
					RestoreMeshTexture();
					foreach (var anim in _animator) {
						anim.enabled = false;
					}

					foreach (var anim in NonHeroAnimator) {
						anim.enabled = false;
					}
				}
			
		}

		// Hit FX attached to the hero are removed now, not when the object is destroyed.
		var fxArr = gameObject.GetComponentsInChildren<OnHitFx>();
		foreach (var fx in fxArr) {
			fx.Remove();
		}

		HideHeroBar();

		Destroy(gameObject, delay);
	}

	protected virtual void HideHeroBar () {
		if (Hud != null) {
			Hud.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Moves the hero toward a point offset by random force-scaled amounts along its own axes, with
	/// a sinking term that grows 10% each 0.02-second tick, while it yaws and pitches. Example:
	/// duration 0.38 gives a step of about 0.053, or about 19 ticks; force 50 adds 144 to 180
	/// degrees of yaw.
	/// </summary>
	IEnumerator MoveAfterDeath (float force, float duration) {
		float gravity = 0f;
		Vector3 start = transform.localPosition;
		var destination = new GameObject().transform;
		destination.position = transform.position;
		destination.rotation = transform.rotation;
		
		float gravitysub = force/40f;
		
		float spdx = UnityEngine.Random.Range(force * 0.3f, force * -0.3f);
		float spdy = UnityEngine.Random.Range(force * 1.4f, force * 1.0f);
		float spdz = UnityEngine.Random.Range(force * -1.0f, force * -0.8f);
		
		destination.Translate(spdx, spdy, spdz);
		
		float rotate = 360 * force / 100 * UnityEngine.Random.Range(1.0f, 0.8f);
		float ystart = transform.eulerAngles.y;
		float zr = transform.eulerAngles.z;
		float xr = transform.eulerAngles.x - UnityEngine.Random.Range(15f, 35f);
		float yend = ystart; yend += rotate;
		float xrend = xr + force * -3.6f + 15f;

		float step = 1 / (duration / 0.02f);
		float frac = 0;
		while(frac< 1)
		{
			transform.localPosition = Vector3.Lerp(start, destination.position + new Vector3(0,gravity,0), frac);
			transform.eulerAngles = new Vector3(Mathf.Lerp(xr,xrend,frac), Mathf.Lerp(ystart, yend, frac), zr);
			gravitysub *= 1.1f;
			gravity -= gravitysub;
			yield return new WaitForSeconds(0.02f);
			frac += step;
		}
	}
	
	/// <summary>
	/// Effects in the order they were applied, read by RemoveSkillEffect to choose the tint.
	/// </summary>
	private List<SkillEffectStats> _appliedSkillEffects =  new List<SkillEffectStats>();
	
	/// <summary>
	/// In order to store the SkillEffect Fx gameObject, in this way we can handle some SkillEffect even when OnHit event have no invoked!!
	/// For example, stun of Echidma.
	/// </summary>
	/// <param name="type"></param>
	/// <param name="fxObj"></param>
	public void RegisterSkillEffectFxObj(BattleSkillEffectType type, GameObject fxObj) {
		if (_activeSkillEffect.ContainsKey(type)) {
			_activeSkillEffect[type].FxObj = fxObj;
		} else {
			_activeSkillEffect[type] = new ActiveSkillEffectData() {FxObj = fxObj};
		}
	}

	/// <summary>
	/// Spins one full turn per second of Duration over the first 90% while rising by HeroHeight,
	/// then drops back to the starting height in the last 10%. Example: Duration 2 gives 720
	/// degrees over 1.8 seconds and a 0.2-second bounce.
	/// </summary>
	private void ApplyStunSpinTween(SkillEffectStats stats) {
		if (_state == HeroStatus.Dying) {
			return;
		}
		
		Sequence seq = DOTween.Sequence();
		seq.Append(CachedTransform.DOLocalRotate(Vector3.up * 360f * stats.Duration, stats.Duration * 0.9f, RotateMode.LocalAxisAdd));
		seq.Insert(0f, CachedTransform.DOLocalMoveY(CachedTransform.localPosition.y + HeroHeight, stats.Duration * .9f).SetEase(Ease.OutExpo));
		seq.Append(CachedTransform.DOLocalMoveY(CachedTransform.localPosition.y, stats.Duration * .1f).SetEase(Ease.OutBounce));
		seq.Play();
	}

	/// <summary>
	/// Does nothing unless a CloneMedusa entry is active. Applying swaps in the grayscale shader,
	/// and clearing restores each material's shader from _originalShaders.
	/// </summary>
	private void ApplyMedusaPetrify (bool applying) {
		if (!_activeSkillEffect.ContainsKey(BattleSkillEffectType.CloneMedusa)) {
			return;
		}

		var shader = ShaderManager.GetShader("BRAROFEN/GrayScaleUnlitColor");
		if (applying) { 
			if (shader != null) {
				for (int i = 0; i < _materials.Count; i++) {
					_materials[i].shader = shader;
				}
			}
		} else {
			for (int i = 0; i < _materials.Count; i++) {
				_materials[i].shader = _originalShaders[i];
			}
		}
	}

	/// <summary>
	/// Launching runs at the attack speed multiplier when one is applied, and otherwise at 1.
	/// Moving runs at the absolute speed multiplier, so a negative value still animates forward.
	/// All other states run at 1.
	/// </summary>
	private void ApplyAnimatorSpeed (HeroStatus _currentState) {
		switch (_currentState) {
			case HeroStatus.Launching:
				if (_appliedAttackSpeed) {
					SetAnimatorSpeed(_attackSpeedMultiplier);
					if(SkillParticleEffect != null){
						SetEffectSpeed (_attackSpeedMultiplier);
					}					
				} else {
					SetAnimatorSpeed(1f);

					if(SkillParticleEffect != null){
						SetEffectSpeed (1f);
					}					
				}


				break;
			case HeroStatus.Moving:
				SetAnimatorSpeed (Math.Abs(_speedMultiplier));
				break;
			default:
				SetAnimatorSpeed (1f);
				break;
		}
	}

	private void SetAnimatorSpeed (float _timeScale) {
		foreach (var anim in _animator) {
			anim.speed = _timeScale;	
		}
	}

	public void DisableAnimator(){
		foreach (var anim in _animator) {
			anim.enabled = false;
		}

		foreach (var anim in NonHeroAnimator) {
			anim.enabled = false;
		}
	}
	public void EnableAnimator(){
		foreach (var anim in _animator) {
			anim.enabled = true;
		}
		foreach (var anim in NonHeroAnimator) {
			anim.enabled = true;
		}
	}

	private void SetEffectSpeed (float _timeScale) {
		for (int i = 0; i < SkillParticleEffect.Length; i++) {
			SkillParticleEffect[i]._onTimeScaleChange (_timeScale);
		}
	}

	protected virtual void StopSkillEffect () {
		for (int i = 0; i < SkillParticleEffect.Length; i++) {
			SkillParticleEffect[i].Stop ();
		}
	}

	protected virtual void PlaySkillEffect () {
		for (int i = 0; i < SkillParticleEffect.Length; i++) {
			SkillParticleEffect[i].Play ();
		}
	}

	/// <summary>
	/// The pull target lies Damage/1000 of the attacker's path beyond the attacker. Example: the
	/// attacker at 0.3 with Damage 50 gives 0.35.
	/// </summary>
	private void ApplyPullSkillEffect (ClientHero attacker, SkillEffectStats skillEffectStats) {
		if (attacker == null || attacker.CurrentPath == null || CurrentPath == null) {
			return;
		}

		// With ChangeLaneToOwner, the hero moves to its owner's path in the attacker's lane and is
		// tweened in world space; CurrentPosition is not updated by this tween.
		if (skillEffectStats.ChangeLaneToOwner) {
			CurrentPath = ClientBattleManager.Instance.GetMapPath(PlayerNo, attacker.PathIndex);
			var des = attacker.CurrentPath.GetPositionByPercentage(attacker.CurrentPosition + (skillEffectStats.Damage / 1000f)).FromVector3D();
			
			Sequence mySequence = DOTween.Sequence();
			mySequence.Append(CachedTransform.DOMove(des, skillEffectStats.Duration));
			mySequence.AppendCallback(() => {
				if (mySequence != null) {
					mySequence.Kill();
				}
			});
			mySequence.Play();
		} else {
			var targetPercentage = CurrentPath.GetPercentageWithPosition(attacker.CurrentPath.GetPositionByPercentage(attacker.CurrentPosition + (skillEffectStats.Damage / 1000f)), 0.01f);
			
			// Otherwise the path fraction is tweened through SetPosition; the tweener is kept so
			// RemoveSkillEffect can kill it early.
			_pullSkillEffectTweener = DOVirtual.Float(CurrentPosition, targetPercentage, skillEffectStats.Duration, value => {
				SetPosition(value);
			}).OnComplete(() => {
				_pullSkillEffectTweener = null;
			});
		}
	}

	/// <summary>
	/// Called with this hero as owner, so it pushes the hero back Damage/1000 along its own path.
	/// Example: at 0.4 with Damage 100, the target is 0.3.
	/// </summary>
	private void ApplyKnockBackSkillEffect (ClientHero owner, SkillEffectStats skillEffectStats) {
		if (owner == null || owner.CurrentPath == null || CurrentPath == null) {
			return;
		}
		
		var targetPercentage = CurrentPath.GetPercentageWithPosition(owner.CurrentPath.GetPositionByPercentage(owner.CurrentPosition - (skillEffectStats.Damage / 1000f)), 0.01f);
		
		DOVirtual.Float(CurrentPosition, targetPercentage, skillEffectStats.Duration, value => {
			SetPosition(value);
		});
	}
}

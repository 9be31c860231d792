using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.UserType;
using Assets.Scripts.ClientBattleTest;
using System.Collections.Generic;

public class ClientBattleManager : MonoBehaviour
{
    public static event EventHandler<BattleHeroSpawnSucceedEventArgs> BattleHeroSpawnSucceed;
    public static event EventHandler<BattleHeroSpawnFailedEventArgs> BattleHeroSpawnFailed;
    public static event EventHandler<BattleHeroUpdateEventArgs> BattleHeroUpdated;
    public static event EventHandler<BattleHeroUpdateEventArgs> BattleHeroResetAnim;
    public static event EventHandler<BattleReadyEventArgs> BattleReady;
    public static event EventHandler<BattleStartedEventArgs> BattleStarted;
    public static event EventHandler<BattlePausedEventArgs> BattlePaused;
    public static event EventHandler<BattleEndedEventArgs> BattleEnded;
    public static event EventHandler<BattleMatchUpdateEventArgs> BattleUpdated;
    public static event EventHandler<BattleObjectRemovedEventArgs> BattleObjectRemoved;
    public static event EventHandler<BattleProjectileSpawnedEventArgs> BattleProjectileSpawned;
    public static event EventHandler<BattleProjectileUpdateEventArgs> BattleProjectileUpdated;
    public static event EventHandler<BattleProjectileHitEventArgs> BattleProjectileHit;
    public static event EventHandler<BattleEffectAppliedEventArgs> BattleEffectApplied;
    public static event EventHandler<BattleEffectRemovedEventArgs> BattleEffectRemoved;
    public static event EventHandler<BattleHeroStateChangeEventArgs> BattleHeroStateChanged;
    public static event EventHandler<BattleTrapSpawnedEventArgs> BattleTrapSpawned;
    public static event EventHandler<BattleTrapUpdateEventArgs> BattleTrapUpdated;
    public static event EventHandler<BattleArtifactHitEventArgs> BattleArtifactHit;
    public static event EventHandler<BattleHeroHitEventArgs> BattleHeroHit;
    public static event EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged;

    public static int RemotePlayerIndex { get; set; }
    public static bool IsSinglePlayer { get; set; }
    public int ImmuneStringID;
    public static bool IsRecordingReplay = false;
    public static bool IsReplayingMatch = false;
    public static Replay ReplayData;
    public static string ReplayFileName;
    public static bool IsSpectatingMatch = false;
    public static string ReplayFolder;

    public static Dictionary<int, HeroStats> HeroesDict { get { return GameDataRepo.Repo_HeroStats; } }
    public static Dictionary<int, ComboInfo> ComboDict { get { return GameDataRepo.Repo_ComboInfo; } }
    public static Dictionary<int, ProjectileStats> ProjectilesDict { get { return GameDataRepo.Repo_ProjectileStats; } }
    public static Dictionary<int, TrapInfo> TrapsDict { get { return GameDataRepo.Repo_TrapInfo; } }
    public static ClientBattleManager Instance { get; private set; }
    public PathInfo[] Paths { get; private set; }
    public int CurrentPlayerHealth { get { return _curHealth; } }
    public int CurrentOpponentHealth { get { return _opponentHealth; } }
    public int CurrentPlayerMana { get { return _curMana; } }
    public int CurrentOpponentMana { get { return _opponentMana; } }
    public ThroneMarker[] _thrones { get; private set; }
    public string MapDir = "Bundle/Src/Map/";

    private List<ClientHero> _activeHeroes = new List<ClientHero>();
    private List<ClientProjectile> _activeProjectiles = new List<ClientProjectile>();
    private List<ClientTrap> _activeTraps = new List<ClientTrap>();
    private bool _isBattleReady = false;
    private bool _isPaused = false;
    private int _chosenHeroId;
    private int _curHealth;
    private int _curMana;
    public int MyIndex { get { return _myIndex; } }
    private int _myIndex;
    private int _opponentHealth;
    private int _opponentMana;
    public bool IsPaused { get { return _isPaused; } }
    private IMatch _match;
    private float _timeSinceLastUpdate;
    public int PlayerManaRegenRate = 2;
    public int PlayerMaxHealth { get; set; }
    public int PlayerMaxMana { get; set; }
    public int OpponentMaxHealth { get; set; }
    public int OpponentMaxMana { get; set; }
    public bool EnableRecording = false;
    private int _mapId;
    private Replay _replay;
    private List<BattleObjectRemovedEventArgs> _pendingRemove = new List<BattleObjectRemovedEventArgs>();
    private int _winnerPlayerIndex;
    public float FloatingTextDamgeScale = 0.5f;
    public List<ClientHero> ActiveHeroes { get { return _activeHeroes; } }
    public IMatch CurMatch
    {
        get { return _match;}
    }
    private Dictionary<string, List<GameObject>> _hitFxPool = new Dictionary<string, List<GameObject>>();
    private Dictionary<string, GameObject> _prefabCache = new Dictionary<string, GameObject>();
    private List<Dictionary<int, ProjectileSpawnData>> _projectileSpawnDataList = new List<Dictionary<int, ProjectileSpawnData>>();
    private List<Dictionary<int, TrapSpawnData>> _trapSpawnDataList = new List<Dictionary<int, TrapSpawnData>>();

    public Color CloneHeroColor = new Color(62.0f / 255.0f, 1, 142.0f / 255.0f);
    public string CloneHeroSpawnFx = "Bundle/Src/FX/fx_mindcontrol_clone";

    public int[] IgnoreSpawnHeroId;

    private MatchStatisticsTracker _statisticsTracker;

    private string _immuneStr;

    private static Deck _myDeck;

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;
    }

    void OnDestroy()
    {
        _prefabCache.Clear();
    }

    public void Init(int mapId, bool isLocal)
    {
        Debug.Log("Init mapid: " + mapId);
        _mapId = mapId;
        OpponentMaxHealth = PlayerMaxHealth = _opponentHealth = _curHealth = 1000;
        OpponentMaxMana = PlayerMaxMana = _opponentMana = _curMana = 100;
        IsSinglePlayer = isLocal;
        string mapPath = string.Empty;

        int collectionId = isLocal ? RepoManager.Instance.LevelRepoID : RepoManager.Instance.PVPRoomRepoID;
        List<DATASET> stageRepoInfo = RepoManager.GetRepoData(collectionId, mapId);
        if (stageRepoInfo.Count > 0 && stageRepoInfo[0].ContainsKey("path"))
        {
            mapPath = Helper.StripPath((string)stageRepoInfo[0]["path"]);
        }
        Debug.Log("Loading map " + mapPath);
        ResourceManager.Load(MapDir + mapPath, "Map", false, _onMapLoaded, stageRepoInfo, false);
        _immuneStr = LanguageManager.GetString(ImmuneStringID);
    }

    private void _onMapLoaded(List<AssetBundleItemInfo> arg1, object arg2)
    {
        if (arg1 != null && arg1.Count > 0)
        {
            if (arg1[0].Obj != null)
            {
                List<DATASET> stageRepoInfo = (List<DATASET>)arg2;

                TextAsset textAsset = arg1[0].Obj as TextAsset;
                MapInfo mapInfo = JsonConvert.DeserializeObject<MapInfo>(textAsset.text);

                if (IsSpectatingMatch)
                {
                    Debug.Log("Creating a Spectator match");
                    _match = new SpectatorMatch(GameClientMgr.serverMgr);
                }
                else if (IsReplayingMatch)
                {
                    Debug.Log("REPLAYING MATCH ");
                    _match = new ReplayMatch(ReplayData);
                    _myIndex = ReplayData.ReplayPlayers[0].PlayerIndex;
                }
                else if (IsSinglePlayer)
                {
                    Debug.Log("Local game, index: " + MyIndex);

                    _myIndex = 0;
                    _match = new Match(HeroesDict, ComboDict, ProjectilesDict, TrapsDict);
                }
                else
                {
                    Debug.Log("Online game, index: " + RemotePlayerIndex);
                    _myIndex = RemotePlayerIndex;
                    _match = new RemoteMatch(GameClientMgr.serverMgr);
                }

                mapInfo.Id = _mapId;
                _match.Init(IsSinglePlayer, mapInfo);


                if (IsSinglePlayer && !IsReplayingMatch)
                {
                    int aiId = 0;
                    int manaRegenRate = PlayerManaRegenRate;
                    if (stageRepoInfo.Count > 0)
                    {
                        if (stageRepoInfo[0].ContainsKey("ai"))
                            aiId = Convert.ToInt32(stageRepoInfo[0]["ai"]);

                        if (stageRepoInfo[0].ContainsKey("manaregen"))
                            manaRegenRate = Convert.ToInt32(stageRepoInfo[0]["manaregen"]);

                        if (stageRepoInfo[0].ContainsKey("health"))
                            OpponentMaxHealth = Convert.ToInt32(stageRepoInfo[0]["health"]);
                            
                        if (stageRepoInfo[0].ContainsKey("mana"))
                            OpponentMaxMana = Convert.ToInt32(stageRepoInfo[0]["mana"]);
                    }
                    
                    List<HeroStats> myHeroes = _myDeck.SelectedHeroes.ConvertAll(h => GameDataRepo.Repo_HeroStats[h]);
                    List<ComboInfo> myCombos = _myDeck.SelectedCombos.ConvertAll(h => GameDataRepo.Repo_ComboInfo[h]);
                    _match.AddPlayer(0, PlayerMaxHealth, PlayerMaxMana, myHeroes, myCombos, 0, manaRegenRate);

                    Deck oppDeck = GameManager.GetOpponentDeck();

                    List<HeroStats> oppHeroes = oppDeck.SelectedHeroes.ConvertAll(h => GameDataRepo.Repo_HeroStats[h]);
                    List<ComboInfo> oppCombos = oppDeck.SelectedCombos.ConvertAll(h => GameDataRepo.Repo_ComboInfo[h]);
                    int oppId = _match.AddPlayer(1, OpponentMaxHealth, OpponentMaxMana, oppHeroes, oppCombos, 0, manaRegenRate);

                    AIManager.Instance.Init(aiId, (Match)_match, stageRepoInfo[0]);
                }

                if (EnableRecording && IsRecordingReplay)
                {
                    _replay = new Replay();
                    _replay.Init(_match);
                    _replay.MapId = _mapId;
                    _replay.MyIndex = _myIndex;
                }

                Paths = mapInfo.Paths;
                _subscribeToMatch(_match, true);

                _statisticsTracker = new MatchStatisticsTracker(_match);

                Ready();

                return;
            }
        }

        Debug.Log("Fail to load map data");

        if (IsSinglePlayer)
        {
            _match = new Match(HeroesDict, ComboDict, ProjectilesDict, TrapsDict);
        }
        else
        {
            _match = new RemoteMatch(GameClientMgr.serverMgr);
        }
        _subscribeToMatch(_match, true);
        Quit();

#if UNITY_EDITOR
        Helper.OnScreenDebugLog("Fail to load map");
#endif
    }

    private void _subscribeToMatch(IMatch match, bool subscribe)
    {
        if (match == null)
        {
            return;
        }

        if (subscribe)
        {
            match.BattleTrapSpawned += OnBattleTrapSpawned;
            match.BattleHeroSpawnSucceed += OnBattleHeroSpawned;
            match.BattleHeroSpawnFailed += OnBattleHeroSpawnFailed;
            match.BattleHeroUpdated += OnHeroUpdated;
            match.BattleHeroResetAnim += OnHeroResetAnim;
            match.BattleProjectileSpawned += OnBattleProjectileSpawned;
            match.BattleProjectileUpdated += OnBattleProjectileUpdateReceived;
            match.BattleProjectileHit += OnBattleProjectileHit;
            match.BattleObjectRemoved += OnBattleObjectRemoved;
            match.BattleEnded += OnBattleEnd;
            match.BattlePaused += OnBattlePaused;
            match.BattleReady += OnBattleReady;
            match.BattleUpdated += OnBattleMatchUpdateReceived;
            match.BattleEffectApplied += OnBattleEffectApplied;
            match.BattleEffectRemoved += OnBattleEffectRemoved;
            match.BattleHeroStateChanged += OnBattleHeroStateChanged;
            match.BattleStarted += OnBattleStarted;
            match.BattleTrapUpdated += OnBattleTrapUpdated;
            match.BattleArtifactHit += OnBattleArtifactHit;
            match.BattleHeroHit += OnBattleHeroHit;
            match.BattleHeroPlayerIndexChanged += OnBattleHeroPlayerIndexChanged;
        }
        else
        {
            match.BattleTrapSpawned -= OnBattleTrapSpawned;
            match.BattleHeroSpawnSucceed -= OnBattleHeroSpawned;
            match.BattleHeroSpawnFailed -= OnBattleHeroSpawnFailed;
            match.BattleHeroUpdated -= OnHeroUpdated;
            match.BattleHeroResetAnim -= OnHeroResetAnim;
            match.BattleProjectileSpawned -= OnBattleProjectileSpawned;
            match.BattleProjectileUpdated -= OnBattleProjectileUpdateReceived;
            match.BattleProjectileHit -= OnBattleProjectileHit;
            match.BattleObjectRemoved -= OnBattleObjectRemoved;
            match.BattleEnded -= OnBattleEnd;
            match.BattlePaused -= OnBattlePaused;
            match.BattleReady -= OnBattleReady;
            match.BattleUpdated -= OnBattleMatchUpdateReceived;
            match.BattleEffectApplied -= OnBattleEffectApplied;
            match.BattleEffectRemoved -= OnBattleEffectRemoved;
            match.BattleHeroStateChanged -= OnBattleHeroStateChanged;
            match.BattleStarted -= OnBattleStarted;
            match.BattleTrapUpdated -= OnBattleTrapUpdated;
            match.BattleArtifactHit -= OnBattleArtifactHit;
            match.BattleHeroHit -= OnBattleHeroHit;
            match.BattleHeroPlayerIndexChanged -= OnBattleHeroPlayerIndexChanged;
        }
    }

    private void OnBattleHeroPlayerIndexChanged(object sender, BattleHeroPlayerIndexChangedArgs args)
    {
        ClientHero clientHero = ActiveHeroes.Find(h => h.UniqueID == args.UniqueId);
        if (clientHero != null)
        {
            clientHero.PlayerIndexChanged(args);
        }
    }

    private void OnBattleHeroHit(object sender, BattleHeroHitEventArgs args)
    {
        Vector3 worldPos = Vector3.zero;
        ClientHero hero = null;
        bool find = false;
        for (int i = 0; i < _activeHeroes.Count; i++)
        {
            if (_activeHeroes[i].UniqueID == args.UniqueId)
            {
                hero = _activeHeroes[i];
                _activeHeroes[i].OnHit(args);
                worldPos = _activeHeroes[i].gameObject.transform.position;

                if(args.Damage != 0)
                {
                    Color color = Color.white;
                    if (args.Damage > 0)
                    {
                        color = Color.green;
                        FloatingText.SetText(args.Damage, worldPos, color, FloatingTextDamgeScale);
                    }
                    else if(_activeHeroes[i] as ClientTower != null)
                    {
                        FloatingText.SetText(args.Damage, worldPos, color);
                    }
                }
                if (args.IsImmunity)
                {
                    Color color = Color.green;

                    FloatingText.SetText(_immuneStr, worldPos, color, FloatingTextDamgeScale);
                }
                find = true;
                break;
            }
        }

        if (args.AttackerHeroId != 0 && find)
        {
            string hitfx = GameDataRepo.Repo_HeroStats[args.AttackerHeroId].Skills[args.AttackIndex].OnHitFx;
            GameObject fxObj = RetrieveHitFxObj(hitfx);
            if (fxObj != null)
            {
                OnHitFx component = fxObj.GetComponent<OnHitFx>();
                bool useHeroHeight = component.UseHeroHeight;
                if (useHeroHeight)
                {
                    Vector3 realPos = worldPos;
                    realPos.y += hero.HeroHeight;
                    fxObj.transform.position = realPos;
                }
                else
                {
                    fxObj.transform.position = worldPos;
                }
            }
        }

        if (BattleHeroHit != null)
        {
            BattleHeroHit(this, args);
        }
    }

    private void OnBattleTrapUpdated(object sender, BattleTrapUpdateEventArgs args)
    {
        if (args != null)
        {
            for (int i = 0; i < _activeTraps.Count; i++)
            {
                if (_activeTraps[i] != null)
                {
                    if (_activeTraps[i].UniqueId == args.UniqueId)
                    {
                        _activeTraps[i].ServerUpdate(args);
                        break;
                    }
                }
            }
        }
        if (BattleTrapUpdated != null)
        {
            BattleTrapUpdated(this, args);
        }
    }

    private void OnBattleStarted(object sender, BattleStartedEventArgs args)
    {
        if(BattleStarted != null)
        {
            BattleStarted(this, args);
        }
    }

    private void OnBattleHeroStateChanged(object sender, BattleHeroStateChangeEventArgs args)
    {
        ClientHero clientHero = _activeHeroes.Find(h => h.UniqueID == args.UniqueId);
        if (clientHero != null)
        {
            clientHero.ChangeState(args);
        }

        if (BattleHeroStateChanged != null)
        {
            BattleHeroStateChanged(this, args);
        }
    }

    private void OnBattleEffectRemoved(object sender, BattleEffectRemovedEventArgs args)
    {
        ClientHero target = _activeHeroes.Find(h => h.UniqueID == args.TargetId);
        if (target != null)
        {
            target.RemoveSkillEffect(args);
            if (BattleEffectRemoved != null)
            {
                BattleEffectRemoved(this, args);
            }
        }
    }

    private void OnBattleEffectApplied(object sender, BattleEffectAppliedEventArgs args)
    {
        ClientHero target = _activeHeroes.Find(h => h.UniqueID == args.TargetId);
        if (target != null)
        {
            target.ApplySkillEffect(args);

            HeroStats heroStats = HeroesDict[args.OriginHeroId];
            if (args.OriginAttackIndex >= heroStats.Skills.Count || args.OriginEffectIndex >= heroStats.Skills[args.OriginAttackIndex].Effects.Count)
            {
                return;
            }
            SkillEffectStats skillEffectStats = heroStats.Skills[args.OriginAttackIndex].Effects[args.OriginEffectIndex];
            if (!string.IsNullOrEmpty(skillEffectStats.OnHitPrefab))
            {
                string hitfx = skillEffectStats.OnHitPrefab;
                GameObject fxObj = RetrieveHitFxObj(hitfx);
                if(fxObj != null)
                {
                    OnHitFx component = fxObj.GetComponent<OnHitFx>();
                    bool useHeroHeight = component.UseHeroHeight;
                    bool lookAtTarget = component.LookAtTarget;
                    if (lookAtTarget)
                    {
                        fxObj.transform.rotation = target.CachedTransform.rotation;
                    }
                    if (target.FxHolder != null)
                    {
                        fxObj.transform.parent = target.FxHolder;
                    }
                    else
                    {
                        fxObj.transform.parent = target.CachedTransform;
                    }
                    if (useHeroHeight)
                    {
                        fxObj.transform.localPosition = new Vector3(0, target.HeroHeight, 0);
                    }
                    else
                    {
                        fxObj.transform.localPosition = Vector3.zero;
                    }
                    target.RegisterSkillEffectFxObj(skillEffectStats.Type, fxObj);
                }
            }

            if (BattleEffectApplied != null)
            {
                BattleEffectApplied(this, args);
            }
        }
    }

    private void OnHeroUpdated(object sender, BattleHeroUpdateEventArgs args)
    {
        for (int i = 0; i < _activeHeroes.Count; i++)
        {
            if (_activeHeroes[i].UniqueID == args.UniqueId)
            {
                _activeHeroes[i].ServerUpdate(args);
                break;
            }
        }
    }

    private void OnHeroResetAnim(object sender, BattleHeroResetAnimEventArgs args)
    {
        for (int i = 0; i < _activeHeroes.Count; i++)
        {
            if (_activeHeroes[i].UniqueID == args.UniqueId)
            {
                _activeHeroes[i].ServerResetAnim(args);
                break;
            }
        }
    }

    private void OnBattleReady(object sender, BattleReadyEventArgs arg)
    {
        _isBattleReady = true;

        if (EnableRecording && IsRecordingReplay && _replay.Players.Count == 0)
        {
            _replay.AddPlayer(_match.GetPlayer(0));
            _replay.AddPlayer(_match.GetPlayer(1));
            string spritepath = "";

            List<DATASET> portraitrepo = DataRepo.Get(RepoManager.Instance.PortraitRepoID, GameClientMgr.GetMyProfileInfo().Portrait);
            if (portraitrepo.Count > 0)
            {
                if (portraitrepo[0].ContainsKey("sprite"))
                {
                    spritepath = portraitrepo[0]["sprite"] as string;
                }
            }
            ProfileInfo myProfile = ServerManager.Instance.ProfileInfo;
            Replay.ReplayPlayer thisplayer = new Replay.ReplayPlayer()
            {
                Deck = GameManager.GetSelectedDeck(),
                NickName = myProfile.Nickname,
                AvatarId = myProfile.AvatarId,
                BattleTag = myProfile.BattleTag,
                UID = myProfile.UId,
                PlayerIndex = MyIndex,
                AvatarSprite = spritepath,
            };

            DATASET opponentInfo = GameManager.GetOpponentInfo();
            Replay.ReplayPlayer opponentplayer = new Replay.ReplayPlayer();
            opponentplayer.Deck = GameManager.GetOpponentDeck();
            opponentplayer.PlayerIndex = 1 - MyIndex;

            if (opponentInfo.ContainsKey("nickname"))
                opponentplayer.NickName = opponentInfo["nickname"] as string;

            if (opponentInfo.ContainsKey("battletag"))
                opponentplayer.BattleTag = opponentInfo["battletag"] as string;

            if (opponentInfo.ContainsKey("sprite"))
            {
                opponentplayer.AvatarSprite = opponentInfo["sprite"] as string;
            }

            if (opponentInfo.ContainsKey("avatarid"))
            {
                opponentplayer.AvatarId = Convert.ToInt32(GameManager.GetOpponentInfo()["avatarid"]);
            }

            if (opponentInfo.ContainsKey("UID"))
            {
                opponentplayer.UID = GameManager.GetOpponentUId();
            }

            if (IsSinglePlayer)
            {
                opponentplayer.Extra = new Dictionary<string, object>();
                if (opponentInfo.ContainsKey("path"))
                {
                    opponentplayer.Extra["path"] = opponentInfo["path"];
                }
                if (opponentInfo.ContainsKey("bundle"))
                {
                    opponentplayer.Extra["bundle"] = opponentInfo["bundle"];
                }
            }


            if (MyIndex == 0)
            {
                _replay.AddReplayPlayer(thisplayer);
                _replay.AddReplayPlayer(opponentplayer);
            }
            else
            {
                _replay.AddReplayPlayer(opponentplayer);
                _replay.AddReplayPlayer(thisplayer);
            }
        }

        if(GameManager.GameType == GAMETYPE.BOSS)
        {
            Player opponent = arg.Players[1];

            OpponentMaxHealth = opponent.CurrentHealth;
            _opponentHealth = opponent.CurrentHealth;
            InGameManager.Instance.P2HealthValue.text = OpponentMaxHealth.ToString();
        }
        
        UIRaiseEvent.RaiseEventByID(InGameManager.Instance.BattleReadyEventID);
        if (BattleReady != null)
        {
            BattleReady(this, arg);
        }
    }

    private void OnBattleProjectileSpawned(object sender, BattleProjectileSpawnedEventArgs e)
    {
        ProjectileSpawnData spawnData = _projectileSpawnDataList[e.PlayerIndex].ContainsKey(e.ProjectileTypeId) ?
                                        _projectileSpawnDataList[e.PlayerIndex][e.ProjectileTypeId] : null;
        if (spawnData == null)
        {
            DATASET projectileRepo = RepoManager.GetRepoData(RepoManager.Instance.ProjectileRepoID, e.ProjectileTypeId)[0];
            
            bool useSkin = false;
            int skinIndex = 0;
            
            if(e.OwnerHeroId != 0)
            {
                HeroSpawnInfo ownerSpawnInfo = GameManager.GetHeroSpawnInfo(e.PlayerIndex, e.OwnerHeroId);
                if(ownerSpawnInfo != null)
                {
                    useSkin = ownerSpawnInfo.SelectedSkin > 0;
                    skinIndex = ownerSpawnInfo.SelectedSkinIndex;
                }
            }

            var skins = projectileRepo.ContainsKey("skins") ? projectileRepo["skins"] as Newtonsoft.Json.Linq.JContainer : null;
            if(useSkin && skins != null && skins.Count > skinIndex)
            {
                int skinId = Convert.ToInt32(skins[skinIndex].ToString());
                projectileRepo = RepoManager.GetRepoData(RepoManager.Instance.ProjectileRepoID, skinId)[0];
            }

            spawnData = new ProjectileSpawnData()
            {
                Bundle = projectileRepo["bundle"].ToString(),
                Prefab = projectileRepo["prefab"].ToString(),
                HitFxPrefab = projectileRepo.ContainsKey("hitfxprefab") ? projectileRepo["hitfxprefab"].ToString() : null
            };
            spawnData.QualifiedName = spawnData.Bundle + Path.GetFileNameWithoutExtension(spawnData.Prefab);
            _projectileSpawnDataList[e.PlayerIndex][e.ProjectileTypeId] = spawnData;
        }

        if (_prefabCache.ContainsKey(spawnData.QualifiedName))
        {
            InstantiateProjectile(_prefabCache[spawnData.QualifiedName], e);
        }
        else
        {
            ResourceManager.Load(spawnData.Prefab, spawnData.Bundle, false, PostProjectilePrefabLoad, e, true);
        }
        if (BattleProjectileSpawned != null)
        {
            BattleProjectileSpawned(this, e);
        }
    }
    
    private GameObject RetrieveHitFxObj(string hitfxName)
    {
        if (string.IsNullOrEmpty(hitfxName))
        {
            return null;
        }

        GameObject fxObj = null;
        if (_prefabCache.ContainsKey(hitfxName) && _hitFxPool.ContainsKey(hitfxName))
        {
            var pool = _hitFxPool[hitfxName];
            if(pool.Count > 0)
            {
                fxObj = pool[pool.Count-1];
                pool.RemoveAt(pool.Count - 1);
            }
            else
            {
                var prefab = _prefabCache[hitfxName];
                fxObj = GameObject.Instantiate(prefab) as GameObject;
                OnHitFx component = fxObj.GetComponent<OnHitFx>();
                component.Pool = pool;
            }
        }
        else
        {
            if(_prefabCache.ContainsKey(hitfxName))
            {
                CreateHitFxPool(hitfxName);
            }
            else
            {
                ResourceManager.Load(hitfxName, "FX", false, (arg1, o) =>
                {
                    if (arg1 != null && arg1.Count > 0)
                    {
                        if (arg1[0].Obj != null)
                        {
                            _prefabCache[hitfxName] = arg1[0].Obj as GameObject;
                            CreateHitFxPool(hitfxName);
                        }
                        else
                        {
                            Debug.LogError("Failed to load hitfx " + arg1[0].BundleName + "/" + arg1[0].Name);
                        }
                    }

                }, null, true);
            }
            if (_hitFxPool.ContainsKey(hitfxName))
            {
                return RetrieveHitFxObj(hitfxName);
            }
            return null;
        }
        fxObj.SetActive(true);
        return fxObj;
    }

    private void CreateHitFxPool(string hitfxName)
    {
        List<GameObject> pool = new List<GameObject>();
        _hitFxPool[hitfxName] = pool;
    }

    private void OnBattleProjectileHit(object sender, BattleProjectileHitEventArgs e)
    {
        ProjectileSpawnData spawnData;
        if (_projectileSpawnDataList[e.PlayerIndex].ContainsKey(e.TypeId))
        {
            spawnData = _projectileSpawnDataList[e.PlayerIndex][e.TypeId];
        }
        else
        {
            DATASET projectileRepo = RepoManager.GetRepoData(RepoManager.Instance.ProjectileRepoID, e.TypeId)[0];
            spawnData = new ProjectileSpawnData()
            {
                HitFxPrefab = projectileRepo.ContainsKey("hitfxprefab") ? projectileRepo["hitfxprefab"].ToString() : null
            };
        }

        string hitfx = spawnData.HitFxPrefab;
        if (!string.IsNullOrEmpty(hitfx))
        {
            {
                ClientProjectile clientProjectile = _activeProjectiles.Find(p => p.UniqueId == e.UniqueId);
                if (clientProjectile != null)
                {
                    clientProjectile.OnHit(e);
                    GameObject fxObj = RetrieveHitFxObj(hitfx);
                    if(fxObj != null)
                    {
                        fxObj.transform.position = clientProjectile.CachedTransform.position;
                    }
                }
            }
        }

        if (BattleProjectileHit != null)
        {
            BattleProjectileHit(this, e);
        }
    }

    private void OnBattleArtifactHit(object sender, BattleArtifactHitEventArgs e)
    {
        if (BattleArtifactHit != null)
        {
            BattleArtifactHit(this, e);
        }
    }

    private void OnBattleObjectRemoved(object sender, BattleObjectRemovedEventArgs e)
    {
        switch (e.Type)
        {
            case BattleObjectType.HERO:
                {
                    ClientHero clientHero = _activeHeroes.Find(h => h.UniqueID == e.UniqueId);
                    if (clientHero != null)
                    {
                        _activeHeroes.Remove(clientHero);
                        clientHero.ServerRemove();
                    }
                    else
                    {
                        _pendingRemove.Add(e);
                    }
                }
                break;
            case BattleObjectType.PROJECTILE:
                {
                    ClientProjectile clientProjectile = _activeProjectiles.Find(p => p.UniqueId == e.UniqueId);
                    if (clientProjectile != null)
                    {
                        string hitfx = clientProjectile.Stats.OnEndFx;
                        if (!string.IsNullOrEmpty(hitfx))
                        {
                            GameObject fxObj = RetrieveHitFxObj(hitfx);
                            if(fxObj != null)
                            {
                                fxObj.transform.position = clientProjectile.CachedTransform.position;
                            }
                        }

                        _activeProjectiles.Remove(clientProjectile);
                        clientProjectile.ServerRemove();
                    }
                    else
                    {
                        _pendingRemove.Add(e);
                    }
                }
                break;
            case BattleObjectType.TRAP:
                {
                    ClientTrap clientTrap = _activeTraps.Find(p => p.UniqueId == e.UniqueId);
                    if (clientTrap != null)
                    {
                        _activeTraps.Remove(clientTrap);
                        clientTrap.ServerRemove();
                    }
                    else
                    {
                        _pendingRemove.Add(e);
                    }
                }
                break;
        }
        if (BattleObjectRemoved != null)
        {
            BattleObjectRemoved(this, e);
        }
    }

    private void OnBattleProjectileUpdateReceived(object sender, BattleProjectileUpdateEventArgs e)
    {
        foreach (var item in _activeProjectiles)
        {
            if (item.UniqueId == e.UniqueId)
            {
                item.ServerUpdate(e);
            }
        }
    }

    private void OnBattleMatchUpdateReceived(object sender, BattleMatchUpdateEventArgs e)
    {
        //signal that one of the HP and/or mana is changed
        DATASET data = new DATASET()
        {
            { "playerindex", e.PlayerIndex },
            { "hpdropped", false },
            { "manadropped", false },
            { "hpamountdropped", 0 },
            { "manaamountdropped", 0 }
        };

        bool hpDropped = false;
        bool manaDropped = false;
        int hpAmountDropped = 0, manaAmountDropped = 0;

        if (e.PlayerIndex == _myIndex)
        {
            if (_curHealth > e.Health)
            {
                hpDropped = true;
                hpAmountDropped = _curHealth - e.Health;
            }

            if (_curMana > e.Mana)
            {
                manaDropped = true;
                manaAmountDropped = _curMana - e.Mana;
            }

            _curHealth = e.Health;
            _curMana = e.Mana;
        }
        else
        {
            if (_opponentHealth > e.Health)
            {
                hpDropped = true;
                hpAmountDropped = _opponentHealth - e.Health;
            }

            if (_opponentMana > e.Mana)
            {
                manaDropped = true;
                manaAmountDropped = _opponentMana - e.Mana;
            }

            _opponentHealth = e.Health;
            _opponentMana = e.Mana;

        }

        if (manaDropped || hpDropped)
        {
            data["hpdropped"] = hpDropped;
            data["manadropped"] = manaDropped;
            data["hpamountdropped"] = hpAmountDropped;
            data["manaamountdropped"] = manaAmountDropped;
            UIRaiseEvent.RaiseEventByIDParm(InGameManager.Instance.PlayerHpManaDroppedEventID, data);
        }

        //General update event for hp & mana
        if (BattleUpdated != null)
        {
            BattleUpdated(this, e);
        }

        UIRaiseEventByUID.RaiseEventByUID(InGameManager.Instance.MatchPeriodicalUpdateEventID, e.PlayerIndex, GetPlayerDataset(e.PlayerIndex));
    }

    private void OnBattlePaused(object sender, BattlePausedEventArgs e)
    {
        _isPaused = e.IsPaused;
        if (BattlePaused != null)
        {
            BattlePaused(this, e);
        }
    }

    private void OnBattleEnd(object sender, BattleEndedEventArgs e)
    {
#if UNITY_EDITOR
        Helper.OnScreenDebugLog("On Battle End");
#endif
        if (IsReplayingMatch || IsSpectatingMatch)
        {
            if (e.PlayerIndex != _myIndex)
            {
                e.PlayerIndex = (byte)_myIndex;
                switch (e.Result)
                {
                    case BattleResult.PLAYER_ONE_WIN:
                        e.Result = BattleResult.PLAYER_TWO_WIN;
                        UISetFlag.SetFlag(GameManager.Instance.BattleOpponentFactionFlagID, _match.GetPlayer(1 - _myIndex).ChosenHeroes[0].Faction == Faction.LightSeeker);
                        break;
                    case BattleResult.PLAYER_TWO_WIN:
                        e.Result = BattleResult.PLAYER_ONE_WIN;
                        UISetFlag.SetFlag(GameManager.PlayerFactionFlagID, _match.GetPlayer(_myIndex).ChosenHeroes[0].Faction == Faction.LightSeeker);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (e.Result)
                {
                    case BattleResult.PLAYER_ONE_WIN:
                        UISetFlag.SetFlag(GameManager.PlayerFactionFlagID, _match.GetPlayer(_myIndex).ChosenHeroes[0].Faction == Faction.LightSeeker);
                        break;
                    case BattleResult.PLAYER_TWO_WIN:
                        UISetFlag.SetFlag(GameManager.Instance.BattleOpponentFactionFlagID, _match.GetPlayer(1 - _myIndex).ChosenHeroes[0].Faction == Faction.LightSeeker);
                        break;
                    default:
                        break;
                }
            }

        }

        switch (e.Result)
        {
            case BattleResult.PLAYER_ONE_WIN:
                _winnerPlayerIndex = e.PlayerIndex;
                break;
            case BattleResult.PLAYER_TWO_WIN:
                _winnerPlayerIndex = 1 - e.PlayerIndex;
                break;
            case BattleResult.DRAW:
                _winnerPlayerIndex = -1;
                break;
            default:
                break;
        }
        if (e.PlayerIndex == _myIndex || IsReplayingMatch || IsSpectatingMatch) //prevent double-call of battle ended when both server & client sends in a signal
        {
            Debug.Log("OnBattleEnd. " + e.Result + " Reward: " + e.RewardType + ", " + e.RewardAmount + ", exp: " + e.Exp + ", reason: " + e.Reason);
#if UNITY_EDITOR
            Helper.OnScreenDebugLog("OnBattleEnd. " + e.Result + " Reward: " + e.RewardType + ", " + e.RewardAmount + ", exp: " + e.Exp + ", reason: " + e.Reason);
#endif

            _cleanUp();

            if (BattleEnded != null)
            {
                BattleEnded(this, e);
            }
            IsReplayingMatch = false;
        }
    }

    public DATASET GetMatchResultData()
    {
        int seconds = (int) CurMatch.GetTimeSinceBattleStart();
        int minutes = seconds / 60;
        seconds = seconds - minutes * 60;

        DATASET data = new DATASET()
        {
            { "winner", "dolan" },
            { "matchduration", (minutes < 10 ? "0" : string.Empty) + minutes + ":" + (seconds < 10 ? "0" : string.Empty) + seconds },
            { "winnerindex", _winnerPlayerIndex }
        };


        List<DATASET> playerStats = new List<DATASET>();

        for (int i = 0; i < _statisticsTracker.GetData().Count; i++)
        {
            DATASET playerInfo = GameManager.GetPlayerInfo(i);
            MatchStatisticsTracker.PlayerTrackingData trackingData = _statisticsTracker.GetData()[i];
            List<DATASET> heroLineup = GetHeroLineup(i);
            
            for (int j = 0; j < trackingData.SpawnCount.Count; j++)
            {
                heroLineup[j]["spawncount"] = trackingData.SpawnCount[j];
            }

            List<DATASET> comboLineup = GetComboLineup(i);
            for (int j = 0; j < trackingData.ComboSpawnCount.Count; j++)
            {
                comboLineup[j]["spawncount"] = trackingData.ComboSpawnCount[j];
            }

            DATASET playerStatEntry = new DATASET()
            {
                { "nickname", playerInfo["nickname"] },
                { "combospawned", trackingData.ComboSpawned },
                { "heroeslost", trackingData.HeroesLost },
                { "heroesspawned", trackingData.HeroesSpawned },
                { "dmggiven", trackingData.TotalDamageGiven },
                { "dmgtaken", trackingData.TotalDamageTaken },
                { "herodmgtaken", trackingData.TotalHeroDamageTaken },
                { "herodmggiven", trackingData.TotalHeroDamageGiven },
                { "winnerindex", _winnerPlayerIndex },
                { "sprite", GameManager.GetPlayerInfo(i)["sprite"] },
                { "herolineup", heroLineup },
                { "combolineup", comboLineup }
            };
            playerStats.Add(playerStatEntry);
        }

        data["playerstats"] = playerStats;
        return data;
    }

    private void OnBattleHeroSpawnFailed(object sender, BattleHeroSpawnFailedEventArgs e)
    {
        Debug.LogWarning("OnBattleHeroSpawnFailed: " + e.PlayerIndex + " : " + e.SlotIndex);

        if (BattleHeroSpawnFailed != null)
        {
            BattleHeroSpawnFailed(this, e);
        }
    }

    public void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos)
    {
        _match.SpawnBoss(playerIndex, heroId, laneIndex, worldPos);
    }

    private void OnBattleHeroSpawned(object sender, BattleHeroSpawnSucceedEventArgs e)
    {
        {
            if(IgnoreSpawnHeroId != null && IgnoreSpawnHeroId.Contains(e.HeroId))
            {
                return;
            }

            if(ActiveHeroes.FindIndex(h => h.UniqueID == e.UniqueId) != -1)
            {
                return;
            }

            Player player = GetPlayer(e.PlayerIndex);

            HeroSpawnInfo spawnInfo = null;

            if (e.IsCombo)
            {
                if(player != null && IsSpectatingMatch)
                {
                    DATASET dataset = new DATASET()
                    {
                        { "slotindex", player.ChosenCombos.FindIndex(c => c.ComboId == e.ComboId) }
                    };
                    UIRaiseEventByUID.RaiseEventByUID(InGameManager.Instance.SpectatorComboSpawnedEventID, e.PlayerIndex, dataset);

                    ComboInfo comboInfo = ComboDict[e.ComboId];
                    foreach(int hero in comboInfo.HeroIds)
                    {
                        dataset = new DATASET()
                        {
                            { "slotindex", player.ChosenHeroes.FindIndex(h => h.HeroId == hero) }
                        };
                        UIRaiseEventByUID.RaiseEventByUID(InGameManager.Instance.SpectatorHeroSpawnedEventID, e.PlayerIndex, dataset);
                    }
                }
                spawnInfo = GameManager.GetComboSpawnInfo(e.PlayerIndex, e.ComboId);
            }
            else
            {
                if (player != null && IsSpectatingMatch)
                {
                    DATASET dataset = new DATASET()
                    {
                        { "slotindex", player.ChosenHeroes.FindIndex(h => h.HeroId == e.HeroId) }
                    };
                    UIRaiseEventByUID.RaiseEventByUID(InGameManager.Instance.SpectatorHeroSpawnedEventID, e.PlayerIndex, dataset);
                }
                spawnInfo = GameManager.GetHeroSpawnInfo(e.PlayerIndex, e.HeroId);
            }

            if (spawnInfo == null)
            {
                int skinIndex = 0;
                bool useSkin = false;
                if(e.OwnerHeroId != 0)
                {
                    HeroSpawnInfo ownerSpawnInfo = GameManager.GetHeroSpawnInfo(e.PlayerIndex, e.OwnerHeroId);
                    if (ownerSpawnInfo != null)
                    {
                        useSkin = ownerSpawnInfo.SelectedSkin > 0;
                        skinIndex = ownerSpawnInfo.SelectedSkinIndex;
                    }
                }

                spawnInfo = new HeroSpawnInfo()
                {
                    id = e.HeroId,
                    SelectedSkinIndex = skinIndex,
                };
                List<DATASET> heroData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, e.HeroId);

                var skins = heroData[0].ContainsKey("skins") ? heroData[0]["skins"] as Newtonsoft.Json.Linq.JContainer : null;
                if(useSkin && skins != null && skins.Count > skinIndex)
                {
                    int skinId = Convert.ToInt32(skins[skinIndex]["id"].ToString());
                    List<DATASET> heroSkinData = RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, skinId);
                    spawnInfo.path = (string)heroSkinData[0]["path"];
                    spawnInfo.bundle = (string)heroSkinData[0]["bundle"];

                }
                else
                {
                    spawnInfo.path = (string)heroData[0]["path"];
                    spawnInfo.bundle = (string)heroData[0]["bundle"];
                }
                GameManager.AddHeroSpawnInfo(e.PlayerIndex, e.HeroId, spawnInfo);
            }

            string heroHash = spawnInfo.bundle + Path.GetFileNameWithoutExtension(spawnInfo.path);
            if (_prefabCache.ContainsKey(heroHash))
            {
                InstantiateHero(_prefabCache[heroHash], e);
            }
            else
            {
                ResourceManager.Load(spawnInfo.path, spawnInfo.bundle, false, PostHeroPrefabLoad, e, true);
            }

            if (BattleHeroSpawnSucceed != null)
            {
                BattleHeroSpawnSucceed(this, e);
            }
        }
    }

    private void OnBattleTrapSpawned(object sender, BattleTrapSpawnedEventArgs e)
    {
        TrapSpawnData spawnData = _trapSpawnDataList[e.PlayerIndex].ContainsKey(e.TrapId) ? _trapSpawnDataList[e.PlayerIndex][e.TrapId] : null;
        if (spawnData == null)
        {
            DATASET trapRepo = RepoManager.GetRepoData(RepoManager.Instance.TrapRepoID, e.TrapId)[0];

            bool useSkin = false;
            int skinIndex = 0;

            if (e.OwnerHeroId != 0)
            {
                HeroSpawnInfo ownerSpawnInfo = GameManager.GetHeroSpawnInfo(e.PlayerIndex, e.OwnerHeroId);
                if (ownerSpawnInfo != null)
                {
                    useSkin = ownerSpawnInfo.SelectedSkin > 0;
                    skinIndex = ownerSpawnInfo.SelectedSkinIndex;
                }
            }

            var skins = trapRepo.ContainsKey("skins") ? trapRepo["skins"] as Newtonsoft.Json.Linq.JContainer : null;
            if (useSkin && skins != null && skins.Count > skinIndex)
            {
                int skinId = Convert.ToInt32(skins[skinIndex].ToString());
                trapRepo = RepoManager.GetRepoData(RepoManager.Instance.TrapRepoID, skinId)[0];
            }

            spawnData = new TrapSpawnData()
            {
                Bundle = trapRepo["bundle"].ToString(),
                Prefab = trapRepo["prefab"].ToString(),
                HitFxPrefab = trapRepo.ContainsKey("hitfxprefab") ? trapRepo["hitfxprefab"].ToString() : null
            };
            spawnData.QualifiedName = spawnData.Bundle + Path.GetFileNameWithoutExtension(spawnData.Prefab);
            _trapSpawnDataList[e.PlayerIndex][e.TrapId] = spawnData;
        }

        if (_prefabCache.ContainsKey(spawnData.QualifiedName))
        {
            InstantiateTrap(_prefabCache[spawnData.QualifiedName], e);
        }
        else
        {
            ResourceManager.Load(spawnData.Prefab, spawnData.Bundle, false, PostTrapPrefabLoad, e, true);
        }
        if (BattleTrapSpawned != null)
        {
            BattleTrapSpawned(this, e);
        }
    }

    private void PostHeroPrefabLoad(List<AssetBundleItemInfo> arg1, object arg2)
    {
        if (arg1 != null)
        {
            if (arg1.Count > 0)
            {
                string qName = arg1[0].BundleName + Path.GetFileNameWithoutExtension(arg1[0].Name);
                if (arg1[0].Obj != null)
                {
                    _prefabCache[qName] = arg1[0].Obj as GameObject;
                    if (arg2 != null)
                    {
                        InstantiateHero(arg1[0].Obj as GameObject, arg2 as BattleHeroSpawnSucceedEventArgs);
                    }
                    else
                    {
                        lock(_precacheDoneCountLock)
                        {
                            _precacheDoneCount++;
                        }
                        if(IsReplayingMatch && _precacheDoneCount == _precacheCount)
                        {
                            _match.Ready(1);
                        }
                    }
                }
                else
                {
                    Debug.LogError("Failed to spawn hero " + arg1[0].BundleName + "/" + arg1[0].Name);
                }
            }
        }
    }

    private void InstantiateHero(GameObject prefab, BattleHeroSpawnSucceedEventArgs args)
    {
        Vector3 worldPos = new Vector3();
        Quaternion heroRotation = new Quaternion();

        foreach (PathInfo pathInfo in Paths)
        {
            if (pathInfo.PlayerIndex == args.PlayerIndex && pathInfo.LaneIndex == args.LaneIndex)
            {
                worldPos = VectorUtil.FromVector3D(pathInfo.GetPositionByPercentage(0));
                heroRotation = Quaternion.LookRotation(VectorUtil.FromVector3D(pathInfo.GetPositionByPercentage(0.1f)) - worldPos);
                break;
            }
        }

        GameObject heroGo = Instantiate(prefab, worldPos, heroRotation) as GameObject;
        ClientHero clientHero = heroGo.GetComponent<ClientHero>();

        if (clientHero == null)
        {
            Debug.LogWarning("Null hero component: " + gameObject.name);
            return;
        }

        _activeHeroes.Add(clientHero);
        clientHero.Spawn(args);

        BattleObjectRemovedEventArgs removedEvent =
            _pendingRemove.Find(r => r.Type == BattleObjectType.HERO && r.UniqueId == args.UniqueId);
        if (removedEvent != null)
        {
            OnBattleObjectRemoved(this, removedEvent);
            _pendingRemove.Remove(removedEvent);
        }
        else
        {
            if(args.IsClone && !string.IsNullOrEmpty(CloneHeroSpawnFx))
            {
                var cloneFxObj = RetrieveHitFxObj(CloneHeroSpawnFx);
                if(cloneFxObj != null)
                {
                    cloneFxObj.transform.SetParent(clientHero.CachedTransform);
                    cloneFxObj.transform.localPosition = Vector3.zero;
                }
            }
        }
    }

    private void PostProjectilePrefabLoad(List<AssetBundleItemInfo> arg1, object arg2)
    {
        if (arg1 != null)
        {
            if (arg1.Count > 0)
            {
                string qName = arg1[0].BundleName + Path.GetFileNameWithoutExtension(arg1[0].Name);
                if (arg1[0].Obj != null)
                {
                    GameObject prefab = arg1[0].Obj as GameObject;
                    _prefabCache[qName] = prefab;
                    if (arg2 != null)
                    {
                        InstantiateProjectile(prefab, arg2 as BattleProjectileSpawnedEventArgs);
                    }
                }
                else
                {
                    Debug.LogError("Failed to spawn projectile " + arg1[0].BundleName + "/" + arg1[0].Name);
                }
            }
        }
    }

    private void InstantiateProjectile(GameObject prefab, BattleProjectileSpawnedEventArgs args)
    {
        ClientHero owner = _activeHeroes.Find(h =>  h.UniqueID == args.OwnerId);
        GameObject projectileGo;
        if (owner != null)
        {
            projectileGo = Instantiate(prefab, owner.CachedTransform.position, owner.CachedTransform.rotation) as GameObject;
        }
        else
        {
            return;
        }
        ClientProjectile clientProjectile = projectileGo.GetComponent<ClientProjectile>();

        if (clientProjectile == null)
        {
            throw new Exception("Null projectile component");
        }
        
        _activeProjectiles.Add(clientProjectile);
        clientProjectile.Spawn(args, _activeHeroes);
    }

    private void PostArtifactPrefabLoad(List<AssetBundleItemInfo> arg1, object arg2)
    {
        if (arg1 != null)
        {
            if (arg1.Count > 0)
            {
                GameObject artifact = Instantiate(arg1[0].Obj) as GameObject;
                artifact.transform.position = (Vector3)arg2;
            }
        }
    }

    private void PostTrapPrefabLoad(List<AssetBundleItemInfo> arg1, object arg2)
    {
        if (arg1 != null)
        {
            if (arg1.Count > 0)
            {
                string qName = arg1[0].BundleName + Path.GetFileNameWithoutExtension(arg1[0].Name);
                if (arg1[0].Obj != null)
                {
                    GameObject prefab = arg1[0].Obj as GameObject;
                    _prefabCache[qName] = prefab;
                    if (arg2 != null)
                    {
                        InstantiateTrap(prefab, arg2 as BattleTrapSpawnedEventArgs);
                    }
                }
                else
                {
                    Debug.LogError("Failed to spawn trap " + arg1[0].BundleName + "/" + arg1[0].Name);
                }
            }
        }
    }

    private void InstantiateTrap(GameObject prefab, BattleTrapSpawnedEventArgs args)
    {
        GameObject trapGo = Instantiate(prefab) as GameObject;
        ClientTrap clientTrap = trapGo.GetComponent<ClientTrap>();

        if (clientTrap == null)
        {
            throw new Exception("Null trap component : ");
        }

        _activeTraps.Add(clientTrap);
        clientTrap.Spawn(args, _activeHeroes);
    }

    void Update()
    {
        if (!_isBattleReady)
        {
            return;
        }
        if (_match == null)
        {
            return;
        }
        try
        {
            if (_match.Status == MatchStatus.STARTED)
            {
                _match.Simulate(Time.deltaTime);
            }
            if (!_isPaused)
            {
                _timeSinceLastUpdate += Time.deltaTime;
            }
            if (_timeSinceLastUpdate >= 1f)
            {
                //Match Update are send from the Match event system
                _timeSinceLastUpdate = 0;

                //Mana regen
                _match.PlayerRegen();
                _match.GetPeriodicalUpdate();
            }
        }
        catch (Exception e)
        {
#if UNITY_EDITOR
            Helper.OnScreenDebugLog(e.Message);
#endif
            Debug.Log(e.Message);
            throw e;
        }
    }

    public void Spawn(int playerIndex, int selectedButtonIndex, int index, bool isCombo = false, bool force = false, Vector3 worldPosition = default(Vector3))
    {
        try
        {
            if (isCombo)
            {
                _match.SpawnCombo(playerIndex, selectedButtonIndex, index, VectorUtil.ToVector3D(worldPosition), force);
            }
            else
            {
                _match.Spawn(playerIndex, selectedButtonIndex, index, force, VectorUtil.ToVector3D(worldPosition));
            }
        }
        catch (Exception e)
        {
#if UNITY_EDITOR
            Helper.OnScreenDebugLog(e.Message);
#endif
            Debug.LogError(e.Message);
            throw e;
        }
    }

    public static void SetPveDeck(Deck deck)
    {
        _myDeck = deck;
    }

    public void Quit()
    {
        _isBattleReady = false;

        if (_match.Status != MatchStatus.ENDED)
        {
            _match.Quit((byte)_myIndex, QuitReason.NORMAL);
        }
    }

    public void Pause(bool isPaused)
    {
        _match.Pause(isPaused);
    }

    public void Reset(bool signalReady)
    {
        if (_match == null)
        {
            return;
        }
        _match.Reset();
        _match.GetPeriodicalUpdate();
        _cleanUp(true);
        if (signalReady)
        {
            _subscribeToMatch(_match, true);
            Ready();
        }
    }

    public void Ready()
    {
        for (int i = 0; i < 4; i++)
        {
            _projectileSpawnDataList.Add(new Dictionary<int, ProjectileSpawnData>());
            _trapSpawnDataList.Add(new Dictionary<int, TrapSpawnData>());
        }

        Deck myDeck = GameManager.GetSelectedDeck();
        Deck oppDeck = GameManager.GetOpponentDeck();
        _precacheDoneCount = 0;
        _precacheCount = oppDeck.SelectedHeroes.Count + oppDeck.SelectedCombos.Count +
                            myDeck.SelectedHeroes.Count + myDeck.SelectedCombos.Count;

        PrecacheHeroes(1 - MyIndex, oppDeck.SelectedHeroes, false);
        PrecacheHeroes(1 - MyIndex, oppDeck.SelectedCombos, true);
        PrecacheHeroes(MyIndex, myDeck.SelectedHeroes, false);
        PrecacheHeroes(MyIndex, myDeck.SelectedCombos, true);


        _match.Ready(_myIndex);
        if (IsSinglePlayer)
        {
            _match.Ready(1);
        }
    }

    private int _precacheCount;
    private int _precacheDoneCount;
    private readonly object _precacheDoneCountLock = new object();

    private void PrecacheHeroes(int playerIndex, List<int> heroes, bool isCombo)
    {
        foreach (int heroId in heroes)
        {
            HeroSpawnInfo spawnInfo = null;
            if (isCombo)
            {
                spawnInfo = GameManager.GetComboSpawnInfo(playerIndex, heroId);
            }
            else
            {
                spawnInfo = GameManager.GetHeroSpawnInfo(playerIndex, heroId);
            }
            ResourceManager.Load(spawnInfo.path, spawnInfo.bundle, true, PostHeroPrefabLoad, null, true);

            if (!isCombo)
            {
                List<HeroSkillStats> skills = HeroesDict[heroId].Skills;
                foreach (var skill in skills)
                {
                    if (skill.SpawnId != 0)
                    {
                        switch (skill.SpawnType)
                        {
                            case BattleSpawnType.ARTIFACT:
                            {
                                break;
                            }
                            case BattleSpawnType.PROJECTILE:
                            {
                                var spawnData = RepoManager.GetRepoData(RepoManager.Instance.ProjectileRepoID, skill.SpawnId)[0];
                                ResourceManager.Load(spawnData["prefab"].ToString(), spawnData["bundle"].ToString(), true, PostProjectilePrefabLoad, null, true);
                                break;
                            }
                            case BattleSpawnType.TRAP:
                            {
                                var spawnData = RepoManager.GetRepoData(RepoManager.Instance.TrapRepoID, skill.SpawnId)[0];
                                ResourceManager.Load(spawnData["prefab"].ToString(), spawnData["bundle"].ToString(), true, PostTrapPrefabLoad, null, true);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    private void _cleanUp(bool isReset = false)
    {
        _isBattleReady = false;
        _isPaused = false;
        IsSpectatingMatch = false;

        _subscribeToMatch(_match, false);

        for (int i = 0; i < _activeHeroes.Count; i++)
        {
            _activeHeroes[i].ServerRemove();
        }
        _activeHeroes.Clear();

        for (int i = 0; i < _activeProjectiles.Count; i++)
        {
            Destroy(_activeProjectiles[i].gameObject);
        }
        _activeProjectiles.Clear();

        for(int i = 0; i < _activeTraps.Count; i++)
        {
            Destroy(_activeTraps[i].gameObject);
        }
        _activeTraps.Clear();

        if(!isReset)
        {
            _prefabCache.Clear();
        }
    }

    public void CallSpinBattleReward()
    {
        if (!IsSinglePlayer)
        {
            ServerManager.Instance.SpinBattleReward();
        }
    }

    public void LeaveGameServer()
    {
        if (!IsSinglePlayer)
        {
            ServerManager.Instance.LeaveGameServer();
        }

        if (EnableRecording && IsRecordingReplay)
        {
            if (IsSinglePlayer)
            {
                _replay.IsSinglePlayer = true;
                _replay.SinglePlayerGameType = (int)GameManager.GameType;
            }

            if (!Directory.Exists(ReplayFolder))
            {
                Directory.CreateDirectory(ReplayFolder);
            }

            string filepath = ReplayFolder + Path.DirectorySeparatorChar + "replay_" + ToFileNamePart(GameClientMgr.GetMyProfileInfo().Nickname) + "_" + ToFileNamePart(Convert.ToString(GameManager.GetOpponentInfo()["nickname"])) + "_" + DateTime.Now.ToString("yy-MM-dd-hh-mm-ss");
            Debug.Log("Saving replay file to " + filepath);
            _replay.SaveToTextFiles(filepath);
        }
    }

    private static string ToFileNamePart(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        char[] invalid = Path.GetInvalidFileNameChars();
        char[] chars = value.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            if (Array.IndexOf(invalid, chars[i]) >= 0 || chars[i] == '/' || chars[i] == '\\')
            {
                chars[i] = '_';
            }
        }
        return new string(chars);
    }

    public ThroneMarker[] GetThornesMarker()
    {
        if (_thrones == null)
        {
            _thrones = FindObjectsOfType<ThroneMarker>();
        }
        return _thrones;
    }

    #region Dataset for UI
    public Player GetPlayer(int index)
    {
        return _match.GetPlayer(index);
    }

    public DATASET GetPlayerDataset(int index)
    {
        Player player = _match.GetPlayer(index);
        if (player == null)
        {
            return new DATASET();
        }

        List<DATASET> cooldownList = new List<DATASET>();
        for (int i = 0; i < player.Cooldown.Count; i++)
        {
            float cooldown = player.Cooldown[i];
            DATASET data = new DATASET()
            {
                { "value", Mathf.RoundToInt(cooldown) },
                { "percentage", cooldown / player.ChosenHeroes[i].Recharge }
            };

            cooldownList.Add(data);
        }

        List<DATASET> comboCooldownList = new List<DATASET>();
        for (int i = 0; i < player.ComboCooldown.Count; i++)
        {
            float cooldown = player.ComboCooldown[i];
            DATASET data = new DATASET()
            {
                { "value", Mathf.RoundToInt(cooldown) },
                { "percentage", cooldown / player.ChosenCombos[i].Cooldown }
            };

            comboCooldownList.Add(data);
        }

        DATASET ds = new DATASET()
        {
            { "curmana", player.CurrentMana },
            { "curmanapercentage", (float)player.CurrentMana / player.InitialMana },
            { "curhp", player.CurrentHealth },
            { "curhppercentage", (float)player.CurrentHealth / player.InitialHealth },
            { "cooldownlist", cooldownList },
            { "combocooldownlist", comboCooldownList }
        };
        return ds;
    }

    public List<DATASET> GetHeroLineup(int index)
    {
        List<DATASET> lineup = new List<DATASET>();

        Player player = _match.GetPlayer(index);

        if (player == null)
        {
            return lineup;
        }
        Debug.LogWarning("GetHeroLineup " + player.ChosenHeroes.Count);
        for (int i = 0; i < player.ChosenHeroes.Count; i++)
        {
            HeroStats stats = player.ChosenHeroes[i];

            DATASET data = new DATASET()
            {
                { "sprite", RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, stats.HeroId)[0]["sprite"] },
                { "recharge", stats.Recharge },
                { "heroid", stats.HeroId },
                { "index", i }
            };
            lineup.Add(data);
        }

        //compensate for empty slots
        if (player.ChosenHeroes.Count < 8)
        {
            for (int i = player.ChosenHeroes.Count; i < 8; i++)
            {
                DATASET data = new DATASET()
                {
                    { "sprite", "empty" },
                    { "recharge", 0 },
                    { "heroid", 0 },
                    { "index", i }
                };
                lineup.Add(data);
            }
        }

        return lineup;
    }

    public List<DATASET> GetComboLineup(int index)
    {
        List<DATASET> lineup = new List<DATASET>();

        Player player = _match.GetPlayer(index);

        if (player == null)
        {
            return lineup;
        }
        Debug.LogWarning("GetComboLineup " + player.ChosenCombos.Count);
        for (int i = 0; i < player.ChosenCombos.Count; i++)
        {
            ComboInfo stats = player.ChosenCombos[i];

            DATASET data = new DATASET()
            {
                { "sprite", RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, stats.ComboId)[0]["sprite"] },
                { "intro", stats.IntroDuration },
                { "recharge", stats.Cooldown },
                { "comboid", stats.ComboId },
                { "index", i }
            };
            lineup.Add(data);
        }
        return lineup;
    }
    #endregion

    public PathInfo GetMapPath(int playerIndex, int laneIndex)
    {
        foreach (var path in Paths)
        {
            if (path.PlayerIndex == playerIndex && path.LaneIndex == laneIndex)
            {
                return path;
            }
        }
        return null;
    }
}

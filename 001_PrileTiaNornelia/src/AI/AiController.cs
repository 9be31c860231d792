/*
 * Mirrors the battle state the AI needs and runs a behaviour tree over it. The constructor
 * subscribes to the match's events and builds the node tree recursively from an AINodeInfo
 * description, creating each node by class name. It also seeds a spawn time for each chosen hero.
 * The event handlers then keep ActiveHeroes, ActiveTraps and the per-player hero counts in step
 * with spawns, updates and removals. Simulate runs the tree each tick once the battle has started,
 * and the query methods such as GetOpenLanes and GetNearestEnemyDistAndLane answer questions over
 * the mirrored state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.AI
{
  public class AiController
  {
    #region Private Members

    /// <summary>
    /// Root of the tree built by SetupNode; Simulate and Destroy act on it.
    /// </summary>
    private AINode _tree;
    /// <summary>
    /// Live hero count per player, indexed by player index, so only indices 0 and 1 are valid; it
    /// rises on spawn success and falls when a hero object is removed.
    /// </summary>
    private List<int> _heroCount;
    /// <summary>
    /// Starts paused, so Simulate does nothing until BattleStarted fires or Pause(false) is called.
    /// </summary>
    private bool _paused = true;

    #endregion

    public List<AiHeroInfo> ActiveHeroes { get; private set; }
    public List<AiTrap> ActiveTraps { get; private set; }
    public IMatch Match { get; private set; }
    public System.Random Rand { get; private set; }
    /// <summary>
    /// Fixed, so the AI always plays as player 1 and the queries below treat 1 - AiPlayerIndex,
    /// that is 0, as the opponent.
    /// </summary>
    public int AiPlayerIndex { get { return 1; } }
    /// <summary>
    /// Keyed by HeroId, the hero type, not by the unique instance id.
    /// </summary>
    public Dictionary<int, float> HeroLastSpawnTime { get; private set; }
    public float MinContinuousSpawnTime = 2.0f;
    /// <summary>
    /// Filled by SetupNode from every AIBlackboard in the tree, keyed by its Id; a later blackboard
    /// with the same Id replaces the earlier one.
    /// </summary>
    public Dictionary<int, AIBlackboard> _blackboardDict = new Dictionary<int, AIBlackboard>();

    #region Public Methods

    public AiController(IMatch match, AINodeInfo nodes)
    {
      Match = match;

      _heroCount = new List<int>();
      _heroCount.Add(0);
      _heroCount.Add(0);

      ActiveTraps = new List<AiTrap>();
      ActiveHeroes = new List<AiHeroInfo>();
      HeroLastSpawnTime = new Dictionary<int, float>();

      match.BattleHeroSpawnSucceed += OnBattleHeroSpawnSucceed;
      match.BattleHeroSpawnFailed += OnBattleHeroSpawnFailed;
      match.BattleHeroUpdated += OnBattleHeroUpdated;
      match.BattleReady += OnBattleReady;
      match.BattleStarted += OnBattleStarted;
      match.BattlePaused += OnBattlePaused;
      match.BattleEnded += OnBattleEnded;
      match.BattleReset += OnBattleReset;
      match.BattleUpdated += OnBattleUpdated;
      match.BattleObjectRemoved += OnBattleObjectRemoved;
      match.BattleProjectileSpawned += OnBattleProjectileSpawned;
      match.BattleProjectileUpdated += OnBattleProjectileUpdated;
      match.BattleTrapUpdated += OnBattleTrapUpdated;
      match.BattleProjectileHit += OnBattleProjectileHit;
      match.BattleEffectApplied += OnBattleEffectApplied;
      match.BattleEffectRemoved += OnBattleEffectRemoved;
      match.BattleHeroStateChanged += OnBattleHeroStateChanged;
      match.BattleTrapSpawned += OnBattleTrapSpawned;
      match.BattleArtifactHit += OnBattleArtifactHit;
      match.BattleHeroHit += OnBattleHeroHit;

      // The seed is the second of the current minute, 0 to 59; the shuffles and random picks of
      // the node classes draw from this one generator.
      Rand = new System.Random(DateTime.Now.Second);

      // Builds the tree depth first; each node is initialised before its own children are created.
      _tree = SetupNode(null, nodes);

      Player player = match.GetPlayer(AiPlayerIndex);

      foreach (HeroStats stats in player.ChosenHeroes)
      {
        // float.MinValue marks a hero that has not spawned yet, since any recorded spawn time is
        // at least as large.
        HeroLastSpawnTime[stats.HeroId] = float.MinValue;
      }
    }

    private AINode SetupNode(AINode parent, AINodeInfo nodes)
    {
      string prefix = "PrileTia.Nornelia.AI.";
      // Type.GetType with a name that has no assembly part searches only the calling assembly and
      // the core library. ClassName must therefore name a concrete AINode subclass in this
      // namespace with a public parameterless constructor, or the creation or cast below fails.
      Type messageType = Type.GetType(prefix + nodes.ClassName);

      AINode tmp = (AINode)Activator.CreateInstance(messageType);
      // Init runs before any child is attached, so a node's DoInit sees an empty child list.
      tmp.Init(this, parent, nodes.Data);
      tmp.Enabled = nodes.Enabled;
      if (tmp is AIBlackboard)
      {
        _blackboardDict[(tmp as AIBlackboard).Id] = tmp as AIBlackboard;
      }

      foreach (AINodeInfo child in nodes.Children)
      {
        // Children are set up recursively and attached in the order the description lists them.
        AINode node = SetupNode(tmp, child);
        tmp.AddChild(node);
      }

      return tmp;
    }

    public void Destroy()
    {
      _tree.Destroy();
    }

    #endregion

    #region Event Handling

    private void OnBattleHeroUpdated(object sender, BattleHeroUpdateEventArgs args)
    {
      // Updates for heroes not in ActiveHeroes are ignored.
      var hero = ActiveHeroes.FirstOrDefault(h => h.UniqueId == args.UniqueId);
      if (hero != null)
      {
        hero.Position = args.Position;
        hero.Flags = args.Flags;
      }
    }

    private void OnBattleObjectRemoved(object sender, BattleObjectRemovedEventArgs args)
    {
      switch (args.Type)
      {
      case BattleObjectType.Hero:
        // Uses the removal's player index, which must match the index counted when the hero
        // spawned.
        _heroCount[args.PlayerIndex]--;
        ActiveHeroes.RemoveAll(h => h.UniqueId == args.UniqueId);
        break;
      case BattleObjectType.Projectile:
        break;
      case BattleObjectType.Other:
        break;
      case BattleObjectType.Trap:
        ActiveTraps.RemoveAll(t => t.UniqueId == args.UniqueId);
        break;
      default:
        // Any BattleObjectType other than the four handled ones throws.
        throw new ArgumentOutOfRangeException();
      }
    }

    private void OnBattleTrapSpawned(object sender, BattleTrapSpawnedEventArgs args)
    {
      var info = new AiTrap()
      {
        UniqueId = args.UniqueId,
        TrapId = args.TrapId,
        LaneIndex = args.LaneIndex,
        PlayerIndex = args.PlayerIndex,
      };

      ActiveTraps.Add(info);
    }

    private void OnBattleHeroSpawnSucceed(object sender, BattleHeroSpawnSucceedEventArgs args)
    {
      // The entry is keyed by hero type, so a spawn by either player overwrites the time for that
      // hero.
      HeroLastSpawnTime[args.HeroId] = Match.GetTimeSinceBattleStart();
      _heroCount[args.PlayerIndex]++;
      var info = new AiHeroInfo()
      {
        UniqueId = args.UniqueId,
        HeroId = args.HeroId,
        LaneIndex = args.LaneIndex,
        PlayerIndex = args.PlayerIndex,
      };

      ActiveHeroes.Add(info);
    }

    private void OnBattleReady(object sender, BattleReadyEventArgs args)
    {
    }

    private void OnBattleStarted(object sender, BattleStartedEventArgs args)
    {
      // Only this handler unpauses; the other lifecycle handlers leave _paused as it is.
      _paused = false;
    }

    private void OnBattlePaused(object sender, BattlePausedEventArgs args)
    {
    }

    private void OnBattleEnded(object sender, BattleEndedEventArgs args)
    {
    }

    private void OnBattleReset(object sender, BattleResetEventArgs args)
    {
    }

    private void OnBattleUpdated(object sender, BattleMatchUpdateEventArgs args)
    {
    }
    private void OnBattleProjectileSpawned(object sender, BattleProjectileSpawnedEventArgs args)
    {
    }
    private void OnBattleProjectileUpdated(object sender, BattleProjectileUpdateEventArgs args)
    {
    }

    private void OnBattleTrapUpdated(object sender, BattleTrapUpdateEventArgs args)
    {
    }

    private void OnBattleProjectileHit(object sender, BattleProjectileHitEventArgs args)
    {
    }
    private void OnBattleEffectApplied(object sender, BattleEffectAppliedEventArgs args)
    {
    }
    private void OnBattleEffectRemoved(object sender, BattleEffectRemovedEventArgs args)
    {
    }
    private void OnBattleHeroStateChanged(object sender, BattleHeroStateChangeEventArgs args)
    {
    }
    private void OnBattleArtifactHit(object sender, BattleArtifactHitEventArgs args)
    {
    }
    private void OnBattleHeroHit(object sender, BattleHeroHitEventArgs args)
    {
    }
    private void OnBattleHeroSpawnFailed(object sender, BattleHeroSpawnFailedEventArgs args)
    {
    }
    #endregion

    public AIBlackboard GetBlackboard(int id)
    {
      // Throws KeyNotFoundException for an id that no blackboard in the tree declared.
      return _blackboardDict[id];
    }

    public int GetHeroCount(int playerIndex)
    {
      return _heroCount[playerIndex];
    }

    public int GetHeroCountOnLane(int playerIndex, int laneIndex)
    {
      int count = 0;
      foreach (AiHeroInfo info in ActiveHeroes)
      {
        // A laneIndex of -1 counts the player's heroes on every lane.
        if (info.PlayerIndex == playerIndex && (laneIndex == -1 || info.LaneIndex == laneIndex)) count++;
      }

      return count;
    }

    public void GetNearestHeroOnLane(int playerIndex, int laneIndex)
    {
      Match match = (Match)Match;
      int count = 0;
      foreach (IHero info in match.ActiveHeroes)
      {
        if (info.PlayerIndex == playerIndex && (laneIndex == -1 || info.LaneIndex == laneIndex)) count++;
      }
    }

    public bool FindTrapOnLane(int trapId, int laneIndex)
    {
      // Matches a trap of either player.
      foreach(AiTrap trap in ActiveTraps)
      {
        if(trap.TrapId == trapId && trap.LaneIndex == laneIndex)
        {
          return true;
        }
      }

      return false;
    }

    public void Pause(bool pause)
    {
      _paused = pause;
    }

    public void Simulate(float delta)
    {
      if (_paused) return;
      // The root's returned status is discarded; a disabled root keeps the whole tree idle.
      if (_tree.Enabled)
        _tree.Execute(delta);
    }

    private List<AiHeroInfo> GetPlayerDeployedHeroes(int playerIndex)
    {
      var heroes = new List<AiHeroInfo>();

      foreach (AiHeroInfo info in ActiveHeroes)
      {
        if (info.PlayerIndex == playerIndex) heroes.Add(info);
      }

      return heroes;
    }

    /// <summary>
    /// Returns lane indices below LaneCount that the chosen side should push into: true means
    /// player 1, the AI, and false means player 0. Per lane it takes the smallest Position among
    /// own heroes and the smallest 1 - Position among the other side's. A lane is open with no own
    /// hero there, or when both sides have heroes and the own value is larger. Example: own hero at
    /// 0.3 against an enemy at 0.8 compares 0.3 to 0.2, so the lane is open; with the enemy at 0.6
    /// it is 0.3 against 0.4 and stays closed.
    /// </summary>
    public List<int> GetOpenLanes(bool myLanes = true)
    {
      var openLanes = new List<int>();
      var myCounts = new List<int>();
      var oppCounts = new List<int>();
      var myClosestAdvance = new List<float>();
      var oppClosestAdvance = new List<float>();

      // The lists get LaneCount + 1 entries, while the decision loop reads only the first
      // LaneCount.
      for (int i = 0; i <= Match.Map.LaneCount; ++i)
      {
        myCounts.Add(0);
        oppCounts.Add(0);
        myClosestAdvance.Add(float.MaxValue);
        oppClosestAdvance.Add(float.MaxValue);
      }

      // Own side is player 1 and the other side player 0, swapped when myLanes is false.
      var myHeroes = GetPlayerDeployedHeroes(myLanes ? 1 : 0);
      var oppHeroes = GetPlayerDeployedHeroes(myLanes ? 0 : 1);

      foreach (AiHeroInfo hero in myHeroes)
      {
        myCounts[hero.LaneIndex]++;
        if (hero.LaneIndex >= 0 && hero.Position < myClosestAdvance[hero.LaneIndex])
        {
          myClosestAdvance[hero.LaneIndex] = hero.Position;
        }
      }
      foreach (AiHeroInfo hero in oppHeroes)
      {
        oppCounts[hero.LaneIndex]++;
        if (hero.LaneIndex >= 0 && (1.0f - hero.Position) < oppClosestAdvance[hero.LaneIndex])
        {
          oppClosestAdvance[hero.LaneIndex] = 1.0f - hero.Position;
        }
      }

      for (int i = 0; i < Match.Map.LaneCount; ++i)
      {
        if (myCounts[i] > 0 && oppCounts[i] > 0)
        {
          if (myClosestAdvance[i] > oppClosestAdvance[i])
          {
            if (!openLanes.Contains(i)) openLanes.Add(i);
          }
        }
        else if (myCounts[i] <= 0 && oppCounts[i] > 0)
        {
          // Lane is open, I didnt put anything there
          if (!openLanes.Contains(i)) openLanes.Add(i);
        }
        else if (myCounts[i] <= 0 && oppCounts[i] <= 0)
        {
          // No one has anything here, my units are going to walk onto it
          if (!openLanes.Contains(i)) openLanes.Add(i);
        }
      }

      return openLanes;
    }

    /// <summary>
    /// Among opponent heroes in lanes that GetOpenLanes(true) reports open, finds the one with the
    /// smallest Position; on a tie the earlier one in ActiveHeroes wins. pathId and distance are
    /// written only on a match, so they keep the caller's values when this returns false.
    /// </summary>
    public bool GetNearestOpenEnemyDistAndLane(ref int pathId, ref float distance)
    {
      float closest = float.MaxValue;
      bool found = false;

      List<int> myOpenPaths = GetOpenLanes(true);

      List<AiHeroInfo> players = GetPlayerDeployedHeroes(1 - AiPlayerIndex);
      for (int i = 0; i < players.Count; ++i)
      {
        AiHeroInfo hero = players[i];

        if (myOpenPaths.Contains(hero.LaneIndex) && hero.Position < closest)
        {
          closest = hero.Position;
          pathId = hero.LaneIndex;
          found = true;
        }
      }

      if (found) distance = closest;
      return found;
    }

    /// <summary>
    /// Same search over all opponent heroes, whatever the lane state.
    /// </summary>
    public bool GetNearestEnemyDistAndLane(ref int pathId, ref float distance)
    {
      float closest = float.MaxValue;
      bool found = false;

      List<AiHeroInfo> players = GetPlayerDeployedHeroes(1 - AiPlayerIndex);
      for (int i = 0; i < players.Count; ++i)
      {
        AiHeroInfo hero = players[i];

        if (hero.Position < closest)
        {
          closest = hero.Position;
          pathId = hero.LaneIndex;
          found = true;
        }
      }

      if (found) distance = closest;
      return found;
    }
  }
}

/*
 * Runs one battle on a map. Players are registered first and each then marks ready; the call that
 * completes the count places the artifacts, starts the match and spawns the map's default units.
 * Simulate is then called once per tick: it advances the heroes, projectiles and traps, removes
 * those that ask for it, and ends the match on a time limit or when a player reaches exactly zero
 * health. Every spawn path builds its object by reflection from the stats dictionaries and takes
 * the next value of one shared counter as its unique id. Results leave the match only through the
 * EventHandler properties, which are invoked synchronously on the calling thread.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Projectiles;
using PrileTia.Nornelia.BattleLogic.Traps;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using PrileTia.Nornelia.Util;
namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// Only Ready takes a lock. Every other member reads and writes the object lists, the id
    /// counter, the timers and the player data without one.
    /// </summary>
    public class Match : IMatch
    {
        public bool IsSingleplayer { get; private set; }
        /// <summary>
        /// Only skips the zero-health end check in Simulate. The time-limit end still runs, and so
        /// do the spawn cost and cooldown rules.
        /// </summary>
        public bool InvincibleMode;
        /// <summary>
        /// Only skips the mana deduction in Spawn. The mana check there still decides whether a
        /// normal spawn is allowed. Combos never cost mana in this class.
        /// </summary>
        public bool NoManaCost;
        /// <summary>
        /// In Spawn it only skips setting the slot cooldown, and the cooldown check still applies.
        /// In SpawnCombo it lets every attempt pass, yet the combo and hero cooldowns are still set
        /// on success.
        /// </summary>
        public bool NoCooldown;
        /// <summary>
        /// Changed only through Pause. While true, Simulate still counts down the intro and the
        /// with-pause timer but skips everything else, and normal Spawn and SpawnCombo attempts
        /// fail.
        /// </summary>
        public bool IsPaused { get; private set; }
        /// <summary>
        /// Spawns require Started, Simulate stops at Ended, and Quit branches on Started and
        /// Create. The setter is public, so outside code can move the match between states.
        /// </summary>
        public MatchStatus Status { get; set; }
        /// <summary>
        /// Seconds of combo intro still to run. SpawnCombo adds to it and pauses; Simulate
        /// subtracts deltaTime and unpauses once it reaches zero or below. Example with 1.5 and
        /// ticks of 0.5: the value goes 1.0, then 0.5, then 0.0, and Pause(false) runs on the third
        /// tick. A value that ends below zero stays there, because the countdown only runs while it
        /// is above float.Epsilon.
        /// </summary>
        public float IntroDuration { get; set; }

        /// <summary>
        /// Set by Init and cleared by Destroy. Ready, GetMapPath and the Map getter all read
        /// through it.
        /// </summary>
        private MapInfo _map;
        public MapInfo Map { get { return _map; } }

        /// <summary>
        /// Used only by SpawnTrap, to report an unknown trap id.
        /// </summary>
        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        public List<int> Teams = new List<int>();
        /// <summary>
        /// A player's position in this list equals its PlayerIndex, because AddPlayer assigns
        /// Players.Count before adding. GetPlayer, Ready, Spawn and the health list all depend on
        /// that. Reset and Destroy keep the players.
        /// </summary>
        public List<Player> Players = new List<Player>();

        // Common
        public readonly List<IHero> ActiveHeroes = new List<IHero>();
        /// <summary>
        /// Each tick the three active lists are simulated in list order: all heroes first, then all
        /// projectiles, then all traps. Spawns append to the end of these lists.
        /// </summary>
        public readonly List<IProjectile> ActiveProjectiles = new List<IProjectile>();
        public readonly List<ITrap> ActiveTraps = new List<ITrap>();

        // UnSimulationables
        private readonly List<IHero> HeroesToBeRemoved = new List<IHero>();
        /// <summary>
        /// Staging lists for the deferred removal step in Simulate. They are filled only after
        /// every object has been simulated and are emptied again in the same tick, so the indexed
        /// simulation loops never see the active lists shrink.
        /// </summary>
        private readonly List<IProjectile> ProjectilesToBeRemoved = new List<IProjectile>();
        private readonly List<ITrap> TrapsToBeRemoved = new List<ITrap>();
        

        /// <summary>
        /// One counter shared by artifacts, heroes, projectiles and traps. Init sets it to 1, each
        /// successful spawn takes its current value as the id and then increments it. Reset does
        /// not rewind it, and as a ushort it wraps past 65535 in an unchecked context. Events use 0
        /// as the OwnerId when a spawn has no owner.
        /// </summary>
        private ushort UniqueIndex;
        /// <summary>
        /// Advances only on ticks that are unpaused, not ended and not at the time limit. It drives
        /// TimeLimit and every Duration or TimePassed value sent in events.
        /// </summary>
        private float _timeSinceBattleStart = 0f;
        /// <summary>
        /// The four dictionaries come from the constructor and are read by id. Heroes, combos and
        /// projectiles use the indexer, so an unknown id throws KeyNotFoundException. Traps use
        /// TryGetValue and return null instead.
        /// </summary>
        private Dictionary<int, HeroStats> _heroesDict;
        private Dictionary<int, ComboInfo> _combosDict;
        private Dictionary<int, ProjectileStats> _projectilesDict;
        private Dictionary<int, TrapInfo> _trapsDict;

        /// <summary>
        /// Incremented under a lock in Ready, and compared against Players.Count under the same
        /// lock.
        /// </summary>
        private int _readyPlayersCount;

        /// <summary>
        /// Guards the IsReady check, the increment and the comparison in Ready together, so that
        /// exactly one caller sees the count reach Players.Count.
        /// </summary>
        private object _readyPlayersCountLock = new object();

        // NEW timer
        private float _timeSinceBattleStartWithPause;
        /// <summary>
        /// Seconds compared against the unpaused battle time; zero or below turns the limit off.
        /// </summary>
        public int TimeLimit;

        /// <summary>
        /// Keeps the dictionaries for the lifetime of the match. Init must still run before Ready,
        /// because Ready and the spawn paths read the map and the id counter.
        /// </summary>
        public Match(Dictionary<int, HeroStats> heroesDict, Dictionary<int, ComboInfo> combosDict, Dictionary<int, ProjectileStats> projectilesDict, Dictionary<int, TrapInfo> trapsDict)
        {
            _heroesDict = heroesDict;
            _combosDict = combosDict;
            _projectilesDict = projectilesDict;
            _trapsDict = trapsDict;
        }

        /// <summary>
        /// Initializes the map and restarts ids at 1. Players, object lists, timers and Status are
        /// left as they are.
        /// </summary>
        public void Init(bool isSingleplayer, MapInfo map)
        {
            IsSingleplayer = isSingleplayer;
            _map = map;
            _map.Initialize();


            UniqueIndex = 1;
        }

        /// <summary>
        /// Returns the new player's index, or -1 without adding anything when a chosen combo names
        /// a hero the player did not choose. Regen rates are applied per PlayerRegen call. Example:
        /// with two players already added, the next call returns 2.
        /// </summary>
        public int AddPlayer(int teamIndex, int health, int mana, List<HeroStats> heroes, List<ComboInfo> chosenCombos, int healthRegen = 0, int manaRegen = 2)
        {
            List<int> allowedSpawnIds = new List<int>();

            // The ids of the chosen heroes, used to check each combo's member heroes.
            foreach (HeroStats s in heroes)
            {
                allowedSpawnIds.Add(s.HeroId);
            }

            // An empty combo list passes. Example: heroes with ids 3 and 7 and a combo of 3 and 9
            // fails at 9, and the method returns -1.
            foreach (ComboInfo chosenCombo in chosenCombos)
            {
                bool isContinue = true;

                foreach (int heroId in chosenCombo.HeroIds)
                {
                    if (!allowedSpawnIds.Contains(heroId))
                    {
                        isContinue = false;
                        break;
                    }
                }

                if (!isContinue)
                    return -1;
            }

            Player player = new Player()
            {
                InitialHealth = health,
                CurrentHealth = health,
                InitialMana = mana,
                CurrentMana = mana,
                PlayerIndex = Players.Count,
                TeamIndex = teamIndex,
                ChosenHeroes = heroes,
                ChosenCombos = chosenCombos,
                HealthRegenRate = healthRegen,
                ManaRegenRate = manaRegen,
            };

            // Cooldown holds one entry per ChosenHeroes slot and ComboCooldown one per
            // ChosenCombos slot. Both start at 0, meaning ready. Spawn and SpawnCombo index these
            // lists with the same slot numbers they use for the chosen lists.
            for (int i = 0; i < heroes.Count; i++)
            {
                player.Cooldown.Add(0);
            }

            for (int i = 0; i < chosenCombos.Count; i++)
            {
                player.ComboCooldown.Add(0);
            }

            Players.Add(player);

            return player.PlayerIndex;
        }

        /// <summary>
        /// A bad index throws ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public Player GetPlayer(int playerIndex)
        {
            return Players[playerIndex];
        }

        /// <summary>
        /// Marks a player ready. The last player to call it places the artifacts, raises
        /// BattleReady and BattleStarted, sets Status to Started and spawns the map's default
        /// units. A player calling twice is counted once.
        /// </summary>
        public void Ready(int playerIndex)
        {
            bool allReady;

            // An invalid playerIndex throws inside the lock. The lock is released and the count
            // stays unchanged.
            lock (_readyPlayersCountLock)
            {
                if (Players[playerIndex].IsReady)
                    return;

                Players[playerIndex].IsReady = true;
                _readyPlayersCount++;
                allReady = _readyPlayersCount == Players.Count;
            }
            
            // The setup runs outside the lock and only on the call that completed the count, so it
            // happens once per ready cycle until Reset clears the count.
            if (allReady)
            {
                //Add artifact object to simulation.
                HeroStats artifactHero = _heroesDict[999];
                // Every artifact is built from the same stats entry, takes its team from the
                // owning player and gets a fresh unique id. No BattleHeroSpawnSucceed is raised
                // for artifacts.
                foreach (ArtifactInfo info in _map.Artifacts)
                {
                    Artifact artifact = new Artifact(artifactHero);
                    artifact.Init(UniqueIndex, Players[info.PlayerIndex].TeamIndex, info.PlayerIndex, info.LaneIndex, this, null);
                    ActiveHeroes.Add(artifact);
                    UniqueIndex++;
                }



                {
                    // The handler receives the Players list itself, not a snapshot.
                    if (BattleReady != null)
                        BattleReady(this, new BattleReadyEventArgs()
                        {
                            Players = Players,
                        });
                }

                {
                    if (BattleStarted != null)
                        BattleStarted(this, new BattleStartedEventArgs());
                }

                // Status changes only after both events. Handlers of BattleReady and BattleStarted
                // still see the earlier status, so a Spawn or SpawnCombo made from inside them
                // returns at its status check.
                Status = MatchStatus.Started;

                // Default units go through SpawnHeroById, which raises a spawn event for each one.
                // A non-zero WorldPos is then assigned directly and overrides any path placement
                // made inside that call; otherwise the unit is placed at LanePos.
                if (Map.DefaultSpawn != null)
                {
                    foreach (DefaultSpawnInfo spawnInfo in Map.DefaultSpawn)
                    {
                        IHero hero = SpawnHeroById(spawnInfo.PlayerIndex, spawnInfo.SpawnId, spawnInfo.LaneIndex, false, 0, spawnInfo.WorldPos);

                        if (spawnInfo.WorldPos != Domain.Vector3D.Zero)
                            hero.WorldPosition = spawnInfo.WorldPos;
                        else
                            hero.SetPosition(spawnInfo.LanePos);
                    }
                }
            }
        }

        /// <summary>
        /// Order within a tick: total time, intro countdown, pause and ended gate, time-limit
        /// check, and then either the time-limit end or the simulate, remove, zero-health and
        /// cooldown steps.
        /// </summary>
        public void Simulate(float deltaTime)
        {
            // This timer keeps running while paused and after the match ends.
            // GetTimeSinceBattleStartWithPause reports it.
            _timeSinceBattleStartWithPause += deltaTime;

            // Intro Duration part.
            if (IntroDuration > float.Epsilon)
            {
                IntroDuration -= deltaTime;

                if (IntroDuration <= 0)
                    Pause(false);
            }

            // After the match has ended, a call only advances the with-pause timer and the intro
            // countdown.
            if (IsPaused == true || Status == MatchStatus.Ended)
                return;

            // The limit is checked before this tick's time is added, so the end comes one tick
            // after the limit is reached. Example: TimeLimit 60 with ticks of 1.0 reaches 60 after
            // the sixtieth tick and ends on the sixty-first.
            if (TimeLimit > 0 && _timeSinceBattleStart >= TimeLimit)
            {
                Status = MatchStatus.Ended;

                // sameHealth stays true only if every player matches Players[0], and leastHealth
                // becomes the minimum. With no players, Players[0] throws. Example: health values
                // 5, 3, 3 give a win to player 0 and a loss to players 1 and 2, while 4, 4 give a
                // draw.
                bool sameHealth = true;
                int health = Players[0].CurrentHealth;
                int leastHealth = health;

                for (int i = 1; i < Players.Count; i++)
                {
                    Player player = Players[i];

                    if (player.CurrentHealth != health)
                    {
                        sameHealth = false;
                    }

                    if (player.CurrentHealth < leastHealth)
                        leastHealth = player.CurrentHealth;
                }

                List<int> healthList = _getPlayersHealth();

                // Draw
                if (sameHealth == true)
                {
                    // One args object is shared by all draw events, and only PlayerIndex changes
                    // between calls. A handler that keeps the object will later see the last
                    // player's index.
                    BattleEndedEventArgs args = new BattleEndedEventArgs()
                    {
                        Result = BattleResult.Draw,
                        Duration = _timeSinceBattleStart,
                        PlayersHealthRemaining = healthList,
                    };

                    foreach (Player p in Players)
                    {
                        args.PlayerIndex = p.PlayerIndex;

                        if (BattleEnded != null)
                            BattleEnded(this, args);
                    }
                }
                else
                {
                    // Lose or Win
                    foreach (Player player in Players)
                    {
                        // Every player tied at the lowest health loses. Each winner's event
                        // carries its own team as WinningTeam, and loss events leave WinningTeam
                        // unset.
                        if (player.CurrentHealth == leastHealth)
                        {
                            if (BattleEnded != null)
                                BattleEnded(this, new BattleEndedEventArgs()
                                {
                                    Result = BattleResult.Lose,
                                    PlayerIndex = player.PlayerIndex,
                                    Duration = _timeSinceBattleStart,
                                    PlayersHealthRemaining = healthList,
                                });
                        }
                        else
                        {
                            if (BattleEnded != null)
                                BattleEnded(this, new BattleEndedEventArgs()
                                {
                                    Result = BattleResult.Win,
                                    PlayerIndex = player.PlayerIndex,
                                    WinningTeam = (byte)player.TeamIndex,
                                    Duration = _timeSinceBattleStart,
                                    PlayersHealthRemaining = healthList,
                                });
                        }
                    }
                }
            }
            else
            {
                // The unpaused battle time advances only here, before the objects are simulated.
                _timeSinceBattleStart += deltaTime;

                // The loops read Count on every pass. An object spawned during a Simulate call is
                // appended and therefore simulated in the same tick.
                for (int i = 0; i < ActiveHeroes.Count; i++)
                {
                    ActiveHeroes[i].Simulate(deltaTime);
                }

                for (int i = 0; i < ActiveProjectiles.Count; i++)
                {
                    ActiveProjectiles[i].Simulate(deltaTime);
                }

                for (int i = 0; i < ActiveTraps.Count; i++)
                {
                    ActiveTraps[i].Simulate(deltaTime);
                }


                // Check for remove
                for (int i = 0; i < ActiveHeroes.Count; i++)
                {
                    // WantsRemove is checked only after every object has been simulated, so an
                    // object flagged during the tick still completes its own Simulate.
                    if (ActiveHeroes[i].WantsRemove)
                        HeroesToBeRemoved.Add(ActiveHeroes[i]);
                }

                for (int i = 0; i < ActiveProjectiles.Count; i++)
                {
                    if (ActiveProjectiles[i].WantsRemove)
                        ProjectilesToBeRemoved.Add(ActiveProjectiles[i]);
                }

                for (int i = 0; i < ActiveTraps.Count; i++)
                {
                    if (ActiveTraps[i].WantsRemove)
                        TrapsToBeRemoved.Add(ActiveTraps[i]);
                }


                for (int i = 0; i < HeroesToBeRemoved.Count; i++)
                {
                    // The object is destroyed before it leaves the list, and the removal event
                    // then reads its id and player. Clearing the staging list afterwards keeps it
                    // empty for the next tick.
                    HeroesToBeRemoved[i].Destroy();
                    ActiveHeroes.Remove(HeroesToBeRemoved[i]);

                    if (BattleObjectRemoved != null)
                    {
                        BattleObjectRemoved(this, new BattleObjectRemovedEventArgs()
                        {
                            Type = BattleObjectType.Hero,
                            UniqueId = HeroesToBeRemoved[i].UniqueId,
                            PlayerIndex = HeroesToBeRemoved[i].PlayerIndex
                        });
                    }
                }

                HeroesToBeRemoved.Clear();

                for (int i = 0; i < ProjectilesToBeRemoved.Count; i++)
                {
                    // Projectile and trap ids are cast to ushort for the event; hero ids are
                    // passed as they are.
                    ProjectilesToBeRemoved[i].Destroy();
                    ActiveProjectiles.Remove(ProjectilesToBeRemoved[i]);

                    if (BattleObjectRemoved != null)
                    {
                        BattleObjectRemoved(this, new BattleObjectRemovedEventArgs
                        {
                            Type = BattleObjectType.Projectile,
                            UniqueId = (ushort)ProjectilesToBeRemoved[i].UniqueId,
                            PlayerIndex = ProjectilesToBeRemoved[i].PlayerIndex
                        });
                    }
                }

                ProjectilesToBeRemoved.Clear();

                for (int i = 0; i < TrapsToBeRemoved.Count; i++)
                {
                    // Traps use Remove, where heroes and projectiles use Destroy.
                    TrapsToBeRemoved[i].Remove();
                    ActiveTraps.Remove(TrapsToBeRemoved[i]);

                    if (BattleObjectRemoved != null)
                    {
                        BattleObjectRemoved(this, new BattleObjectRemovedEventArgs
                        {
                            Type = BattleObjectType.Trap,
                            UniqueId = (ushort)TrapsToBeRemoved[i].UniqueId,
                            PlayerIndex = TrapsToBeRemoved[i].PlayerIndex
                        });
                    }
                }

                TrapsToBeRemoved.Clear();


                // Check if a team has lost and Cooldown deltaTime
                foreach (Player player in Players)
                {
                    // The first player found at exactly 0 health loses along with their team, and
                    // every other player wins. The break stops later players' cooldowns from
                    // counting down on this tick. Health below 0 is not matched.
                    if (!InvincibleMode && player.CurrentHealth == 0)
                    {
                        // Sends a final snapshot of player stats and dirty heroes, including the
                        // zero health, before the end events.
                        GetPeriodicalUpdate();

                        Status = MatchStatus.Ended;

                        // Duration here comes from the same timer as in the time-limit end.
                        float timePassed = GetTimeSinceBattleStart();
                        List<int> healthList = _getPlayersHealth();

                        // Winning team is the one that has health > 0

                        foreach (Player p in Players)
                        {
                            // Teammates of the player at zero health lose too, even when they
                            // still have health.
                            if (p.TeamIndex == player.TeamIndex)
                            {
                                if (BattleEnded != null)
                                    BattleEnded(this, new BattleEndedEventArgs()
                                    {
                                        Result = BattleResult.Lose,
                                        PlayerIndex = p.PlayerIndex,
                                        Duration = timePassed,
                                        PlayersHealthRemaining = healthList,
                                    });
                            }
                            else
                            {
                                if (BattleEnded != null)
                                    BattleEnded(this, new BattleEndedEventArgs()
                                    {
                                        Result = BattleResult.Win,
                                        PlayerIndex = p.PlayerIndex,
                                        WinningTeam = (byte)p.TeamIndex,
                                        Duration = timePassed,
                                        PlayersHealthRemaining = healthList,
                                    });
                            }
                        }

                        break;
                    }

                    for (int i = 0; i < player.Cooldown.Count; i++)
                    {
                        // The value minus deltaTime is passed to Clamp with 0 as the lower bound
                        // and the old value as the upper bound, so a cooldown only falls and stops
                        // at 0. Example: 0.3 with deltaTime 0.5 gives -0.2, which is held at 0.
                        player.Cooldown[i] = Utilities.Clamp(player.Cooldown[i] - deltaTime, 0f, player.Cooldown[i]);
                    }

                    for (int i = 0; i < player.ComboCooldown.Count; i++)
                    {
                        player.ComboCooldown[i] = Utilities.Clamp(player.ComboCooldown[i] - deltaTime, 0f, player.ComboCooldown[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Called by outside code and also by Simulate when a player hits zero health. It sends
        /// every player's stats, only heroes marked dirty, and every projectile and trap whether or
        /// not they changed. Each section is skipped when its handler is missing.
        /// </summary>
        public void GetPeriodicalUpdate()
        {
            // Update player stats
            if (BattleUpdated != null)
            {
                foreach (Player player in Players)
                {
                    BattleMatchUpdateEventArgs args = new BattleMatchUpdateEventArgs
                    {
                        PlayerIndex = player.PlayerIndex,
                        Health = player.CurrentHealth,
                        Mana = player.CurrentMana,
                        CooldownValues = player.Cooldown,
                        ComboCooldownValues = player.ComboCooldown,
                        TimePassed = _timeSinceBattleStart,
                    };

                    BattleUpdated(this, args);
                }
            }

            // Update hero
            if (BattleHeroUpdated != null)
            {               
                foreach (IHero activeHero in ActiveHeroes)
                {
                    // IsDirty is cleared only when this event has a handler. Without one, the
                    // flags stay set.
                    if (activeHero.IsDirty)
                    {
                        BattleHeroUpdateEventArgs args = new BattleHeroUpdateEventArgs
                        {
                            CurrentState = activeHero.CurrentState,
                            LaneIndex = (byte)activeHero.LaneIndex,
                            Position = activeHero.LanePosition,
                            UniqueId = activeHero.UniqueId,
                            PlayerIndex = activeHero.PlayerIndex,
                            CurrentHealth = (ushort)activeHero.Health,
                            Direction = activeHero.Direction,
                            Flags = activeHero.Flags,
                        };

                        BattleHeroUpdated(this, args);
                        activeHero.IsDirty = false;
                    }
                }
            }

            // Projectile update
            if (BattleProjectileUpdated != null)
            {
                foreach (IProjectile activeProjectile in ActiveProjectiles)
                {
                    // Projectile updates carry both a lane position and a world position; trap
                    // updates carry only a world position.
                    BattleProjectileUpdateEventArgs args = new BattleProjectileUpdateEventArgs
                    {
                        UniqueId = (ushort)activeProjectile.UniqueId,
                        LaneIndex = (byte)activeProjectile.LaneIndex,
                        PlayerIndex = activeProjectile.PlayerIndex,
                        Position3D = new Domain.Vector3D(activeProjectile.WorldPos),
                        Position = activeProjectile.LanePosition
                    };

                    BattleProjectileUpdated(this, args);
                }
            }

            // Trap Update
            if (BattleTrapUpdated != null)
            {
                foreach (ITrap activeTrap in ActiveTraps)
                {
                    BattleTrapUpdateEventArgs args = new BattleTrapUpdateEventArgs()
                    {
                        UniqueId = (ushort)activeTrap.UniqueId,
                        LaneIndex = (byte)activeTrap.LaneIndex,
                        Position3D = activeTrap.WorldPosition,
                    };

                    BattleTrapUpdated(this, args);
                }
            }
        }

        /// <summary>
        /// Adds one step of health and mana regen and keeps each value between 0 and the player's
        /// initial amount. Simulate does not call it, and it also runs while paused or ended.
        /// Example: mana 9 with regen 2 and initial 10 becomes 10.
        /// </summary>
        public void PlayerRegen()
        {
            for (int i = 0; i < Players.Count; i++)
            {

                Players[i].CurrentHealth = Utilities.Clamp(Players[i].CurrentHealth + Players[i].HealthRegenRate, 0, Players[i].InitialHealth);
                Players[i].CurrentMana = Utilities.Clamp(Players[i].CurrentMana + Players[i].ManaRegenRate, 0, Players[i].InitialMana);
            }
        }

        /// <summary>
        /// Returns null unless the match has started. The result is an IProjectile, an ITrap that
        /// can be null, or an IHero. The hero case uses the owner's player and lane and ignores
        /// laneIndex, targets and worldPos, so owner must not be null there.
        /// </summary>
        public object SpawnById(IHero owner, byte skillIndex, BattleSpawnType type, int spawnId, int laneIndex = -1, List<IHero> targets = null, Domain.Vector3D worldPos = default(Domain.Vector3D))
        {
            if (Status != MatchStatus.Started)
                return null;

            object returnObj = null;

            switch (type)
            {
                case BattleSpawnType.Projectile:
                    returnObj = SpawnProjectile(owner, skillIndex, spawnId, targets, laneIndex, worldPos);
                    break;
                case BattleSpawnType.Trap:
                    returnObj = SpawnTrap(owner, skillIndex, spawnId, laneIndex);
                    break;
                case BattleSpawnType.Hero:
                    returnObj = SpawnHeroById(owner.PlayerIndex, spawnId, owner.LaneIndex, false, 0, Domain.Vector3D.Zero, owner);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }

            return returnObj;
        }

        /// <summary>
        /// Creates a hero with no status, cost or cooldown check. With no HeroClass it builds a
        /// plain Hero. Otherwise the class name is looked up in the Heroes namespace and needs a
        /// constructor that takes HeroStats; Type.GetType returns null for an unknown name, and
        /// CreateInstance then throws. A playerIndex of -1 gives team -1.
        /// </summary>
        public IHero SpawnHeroById(int playerIndex, int heroId, int laneIndex, bool isCombo = false, int comboId = 0, Domain.Vector3D position = default(Domain.Vector3D), IHero owner = null, bool spawnedByPlayer = false, bool isClone = false)
        {
            HeroStats stats = _heroesDict[heroId];

            IHero hero = null;

            if (string.IsNullOrEmpty(stats.HeroClass))
            {
                hero = new Hero(stats);
            }
            else
            {
                Type heroType = Type.GetType("PrileTia.Nornelia.BattleLogic.Heroes." + stats.HeroClass);
                hero = (IHero)Activator.CreateInstance(heroType, stats);
            }

            int teamIndex = -1;

            if (playerIndex != -1)
            {
                teamIndex = Players[playerIndex].TeamIndex;
            }

            hero.Init(UniqueIndex, teamIndex, playerIndex, laneIndex, this, owner); 

            ActiveHeroes.Add(hero);

            // For a combo the position is used only when that combo's UseWorldPos is set, and the
            // combo dictionary is read only in that case. For anything else a non-default position
            // is used. A hero on a path is placed by converting the position to a percentage along
            // that path; a hero without one gets the world position.
            if ((isCombo && _combosDict[comboId].UseWorldPos) || (!isCombo && position != default(Domain.Vector3D)))
            {
                if (hero.CurrentPath != null)
                {
                    hero.SetPosition(hero.CurrentPath.GetPercentageWithPosition(position, 0.01f));
                }
                else
                {
                    hero.WorldPosition = position;
                }
            }

            {
                // The reported UniqueId is the value just given to Init, because the counter moves
                // only after the event. Owner fields read 0 when there is no owner.
                if (BattleHeroSpawnSucceed != null)
                    BattleHeroSpawnSucceed(this, new BattleHeroSpawnSucceedEventArgs
                    {
                        HeroId = (ushort)heroId,
                        PlayerIndex = playerIndex,
                        LaneIndex = (byte)laneIndex,
                        UniqueId = UniqueIndex,
                        OwnerId = (ushort)(owner == null ? 0 : owner.UniqueId),
                        IsCombo = isCombo,
                        IsClone = isClone,
                        Position = hero.WorldPosition,
                        ComboId = comboId,
                        SpawnedByPlayer = spawnedByPlayer,
                        OwnerHeroId = (ushort)((owner == null)? 0 : owner.Stats.HeroId)
                    });
            }

            UniqueIndex++;

            return hero;
        }

        /// <summary>
        /// A player's hero spawn from a chosen slot. Out-of-range player or slot indexes go
        /// straight to the failure event.
        /// </summary>
        public void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Domain.Vector3D worldPos)
        {
            if (Status != MatchStatus.Started)
                return;

            bool validSlot = playerIndex >= 0 && playerIndex < Players.Count
                && slotIndex >= 0 && slotIndex < Players[playerIndex].ChosenHeroes.Count
                && slotIndex < Players[playerIndex].Cooldown.Count;

            var stats = validSlot ? Players[playerIndex].ChosenHeroes[slotIndex] : null;

            // && binds tighter than ||. The rule is therefore a valid slot and either (cooldown at
            // 0, enough mana and not paused) or (singleplayer and force). A forced spawn still
            // sets the cooldown and deducts mana unless the flags say otherwise.
            if (validSlot && (Players[playerIndex].Cooldown[slotIndex] <= 0 && Players[playerIndex].CurrentMana >= stats.Mana && IsPaused == false || (IsSingleplayer && force)))
            {
                if (!NoCooldown)
                    Players[playerIndex].Cooldown[slotIndex] = stats.Recharge;

                if (!NoManaCost)
                    Players[playerIndex].CurrentMana -= stats.Mana;

                IHero hero = null;

                if (string.IsNullOrEmpty(stats.HeroClass))
                {
                    hero = new Hero(stats);
                }
                else
                {
                    Type heroType = Type.GetType("PrileTia.Nornelia.BattleLogic.Heroes." + stats.HeroClass);
                    hero = (IHero)Activator.CreateInstance(heroType, stats);
                }
                
                // The hero is placed by its own Init. The worldPos argument is only echoed in the
                // success event.
                hero.Init(UniqueIndex, Players[playerIndex].TeamIndex, playerIndex, laneIndex, this, null);

                ActiveHeroes.Add(hero);

                {
                    // LaneIndex is read from the hero after Init, not from the argument. No
                    // OwnerId is sent.
                    if (BattleHeroSpawnSucceed != null)
                        BattleHeroSpawnSucceed(this, new BattleHeroSpawnSucceedEventArgs
                        {
                            HeroId = (ushort)Players[playerIndex].ChosenHeroes[slotIndex].HeroId,
                            PlayerIndex = playerIndex,
                            LaneIndex = (byte)hero.LaneIndex,
                            UniqueId = UniqueIndex,
                            Position = worldPos,
                            SpawnedByPlayer = true
                        });
                }

                UniqueIndex++;
            }
            else
            {
                {
                    // SlotIndex is cast to byte, so -1 is reported as 255.
                    if (BattleHeroSpawnFailed != null)
                        BattleHeroSpawnFailed(this, new BattleHeroSpawnFailedEventArgs
                        {
                            PlayerIndex = playerIndex,
                            SlotIndex = (byte)slotIndex
                        });
                }
            }
        }

        /// <summary>
        /// Fires a chosen combo. Invalid indexes fail at once. Otherwise every member hero's slot
        /// must be off cooldown, the combo's own cooldown must be 0 and the match must not be
        /// paused. NoCooldown or a forced singleplayer call overrides all of these. Combos cost no
        /// mana.
        /// </summary>
        public void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Domain.Vector3D worldPos,bool force)
        {
            if (Status != MatchStatus.Started)
                return;

            if (playerIndex < 0 || playerIndex >= Players.Count
                || slotIndex < 0 || slotIndex >= Players[playerIndex].ChosenCombos.Count
                || slotIndex >= Players[playerIndex].ComboCooldown.Count)
            {
                if (BattleHeroSpawnFailed != null)
                    BattleHeroSpawnFailed(this, new BattleHeroSpawnFailedEventArgs
                    {
                        PlayerIndex = playerIndex,
                        SlotIndex = (byte)slotIndex,
                        IsCombo = true,
                    });

                return;
            }

            bool canSpawn = true;

            List<HeroStats> chosenHeroes = Players[playerIndex].ChosenHeroes;

            ComboInfo comboStats = Players[playerIndex].ChosenCombos[slotIndex];

            for (int i = 0; i < comboStats.HeroIds.Count; i++)
            {
                // FindIndex returns -1 when a member hero is not among the chosen heroes, which
                // blocks the combo. The found slot indexes Cooldown, which has the same length as
                // ChosenHeroes.
                int heroSlot = chosenHeroes.FindIndex(h => h.HeroId == comboStats.HeroIds[i]);

                if (heroSlot == -1 || Players[playerIndex].Cooldown[heroSlot] > 0)
                {
                    canSpawn = false;
                    break;
                }
            }

            canSpawn = canSpawn && Players[playerIndex].ComboCooldown[slotIndex] <= 0 && IsPaused == false;

            if (NoCooldown || (force && IsSingleplayer))
                canSpawn = true;

            if (!canSpawn)
            {
                {
                    if (BattleHeroSpawnFailed != null)
                        BattleHeroSpawnFailed(this, new BattleHeroSpawnFailedEventArgs
                        {
                            PlayerIndex = playerIndex,
                            SlotIndex = (byte)slotIndex,
                            IsCombo = true,
                        });
                }
            }
            else
            {
                // On success the combo cooldown is set, and so is every member hero's slot, even
                // under NoCooldown. Example: a combo of heroes with Recharge 4 and 6 and a combo
                // Cooldown of 20 sets 20 on the combo slot and 4 and 6 on the hero slots.
                Players[playerIndex].ComboCooldown[slotIndex] = comboStats.Cooldown;

                for (int i = 0; i < comboStats.HeroIds.Count; i++)
                {
                    int heroSlot = chosenHeroes.FindIndex(h => h.HeroId == comboStats.HeroIds[i]);

                    if (heroSlot == -1)
                        continue;

                    Players[playerIndex].Cooldown[heroSlot] = chosenHeroes[heroSlot].Recharge;
                }

                // Simulate intro duration if exists.
                if (comboStats.IntroDuration > 0)
                {
                    // Intros add up, so a second combo during an intro extends the pause. Pause is
                    // called only when the match is not already paused, which avoids a second
                    // paused event. Simulate unpauses once the total runs out, even if the pause
                    // came from elsewhere.
                    IntroDuration += comboStats.IntroDuration;
                    if (!IsPaused)
                        Pause(true);
                }

                if (comboStats.Type == BattleComboType.Hero)
                {
                    // SpawnId picks the hero, and ComboId lets SpawnHeroById read this combo's
                    // UseWorldPos. The hero has no owner.
                    IHero hero = SpawnHeroById(playerIndex, comboStats.SpawnId, laneIndex, true, comboStats.ComboId, worldPos, null, spawnedByPlayer: true);
                }
            
                if (comboStats.Type ==  BattleComboType.Trap)
                {
                    // The trap id passed here is the ComboId, not SpawnId, with no owner and lane
                    // -1. The spawn event has already reported the trap's earlier position when
                    // worldPos is applied and the trap is marked dirty.
                    ITrap trap = SpawnTrap(null, 0, comboStats.ComboId);
                    
                    if (trap != null && comboStats.UseWorldPos)
                    {
                        trap.WorldPosition = worldPos;
                        trap.IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a hero the same way SpawnHeroById does, without a status check, cost, owner or
        /// repositioning. The success event is flagged IsBoss.
        /// </summary>
        public void SpawnBoss(int playerIndex, int heroId, int laneIndex, Domain.Vector3D worldPos)
        {
            HeroStats stats = _heroesDict[heroId];

            IHero hero = null;

            if (string.IsNullOrEmpty(stats.HeroClass))
            {
                hero = new Hero(stats);
            }
            else
            {
                Type heroType = Type.GetType("PrileTia.Nornelia.BattleLogic.Heroes." + stats.HeroClass);
                hero = (IHero)Activator.CreateInstance(heroType, stats);
            }

            int teamIndex = -1;

            if (playerIndex != -1)
            {
                teamIndex = Players[playerIndex].TeamIndex;
            }

            hero.Init(UniqueIndex, teamIndex, playerIndex, laneIndex, this, null);

            ActiveHeroes.Add(hero);


            {
                if (BattleHeroSpawnSucceed != null)
                    BattleHeroSpawnSucceed(this, new BattleHeroSpawnSucceedEventArgs()
                    {
                        HeroId = (ushort)heroId,
                        PlayerIndex = playerIndex,
                        LaneIndex = (byte)laneIndex,
                        UniqueId = UniqueIndex,
                        IsBoss = true,
                        Position = hero.WorldPosition
                    });
            }

            UniqueIndex++;
        }

        /// <summary>
        /// Returns null for an unknown trap id (after logging it) or when the trap's Init fails. In
        /// both cases nothing is added and the id counter does not move, so the next spawn reuses
        /// that id. A missing ClassName falls back to the Trap class in the Traps namespace.
        /// </summary>
        public ITrap SpawnTrap(IHero owner, byte attackIndex, int trapId, int laneIndex = -1)
        {
            TrapInfo trapInfo;

            if (!_trapsDict.TryGetValue(trapId, out trapInfo))
            {
                Logger.InfoFormat("SpawnTrap({0}) - TrapId not found!", trapId);

                return null;
            }

            string trapClassName = trapInfo.ClassName;

            if (string.IsNullOrEmpty(trapClassName))
                trapClassName = "Trap";

            Type type = Type.GetType("PrileTia.Nornelia.BattleLogic.Traps." + trapClassName);

            ITrap trap = (ITrap)Activator.CreateInstance(type, trapInfo);

            // Init gets the id before the trap joins ActiveTraps. A failure leaves no trace in the
            // lists.
            bool success = trap.Init(UniqueIndex, owner, attackIndex, laneIndex);
            
            if (success == false)
                return null;

            ActiveTraps.Add(trap);

            {
                // The event reads owner's fields when there is an owner. An ownerless trap, such
                // as a combo trap, reports no owner and its own player index.
                if (BattleTrapSpawned != null)
                    BattleTrapSpawned(this, new BattleTrapSpawnedEventArgs
                    {
                        LaneIndex = (byte)laneIndex,
                        OwnerId = (ushort)(owner == null ? 0 : owner.UniqueId),
                        PlayerIndex = owner == null ? trap.PlayerIndex : owner.PlayerIndex,
                        UniqueId = UniqueIndex,
                        TrapId = (ushort)trapId,
                        WorldPos = trap.WorldPosition,
                        OwnerHeroId = owner == null ? 0 : owner.Stats.HeroId,
                    });
            }

            UniqueIndex++;

            return trap;
        }

        /// <summary>
        /// Builds the projectile by reflection, falling back to the Projectile class. The owner is
        /// dereferenced for the spawn event whenever that event has a handler. Unlike heroes, the
        /// projectile joins ActiveProjectiles only after the event.
        /// </summary>
        public IProjectile SpawnProjectile(IHero owner, byte attackIndex, int projectileId, List<IHero> targets = null, int laneIndex = -1, Domain.Vector3D worldPos = default(Domain.Vector3D))
        {
            ProjectileStats stats = _projectilesDict[projectileId];

            string projectileClassName = stats.Class;

            if (string.IsNullOrEmpty(projectileClassName))
                projectileClassName = "Projectile";

            Type type = Type.GetType("PrileTia.Nornelia.BattleLogic.Projectiles." + projectileClassName);

            IProjectile projectile = (IProjectile)Activator.CreateInstance(type, stats);

            // Debug.Assert only runs in debug builds.
            System.Diagnostics.Debug.Assert(projectile != null);

            projectile.Init(UniqueIndex, owner, attackIndex, targets, laneIndex, worldPos); 

            // A chain projectile picks its own targets in Init, and the event reports those ids
            // instead of the ones passed in.
            if (projectile is ChainProjectile)
                targets = (projectile as ChainProjectile).Targets;

            List<ushort> targetIds = null;

            if (targets != null)
                targetIds = targets.ConvertAll(h => h.UniqueId);

            // TargetPosition stays default unless the projectile is an AoE projectile, which
            // reports its own target position, or a direction-follow projectile, which reports the
            // worldPos argument.
            Domain.Vector3D targetPosition = default(Domain.Vector3D);

            if (projectile is AoeProjectile)
            {
                targetPosition = (projectile as AoeProjectile).TargetPosition;
            }

            if (projectile is DirectionFollowProjectile)
            {
                targetPosition = worldPos;
            }

            {
                if (BattleProjectileSpawned != null)
                    BattleProjectileSpawned(this, new BattleProjectileSpawnedEventArgs
                    {
                        ProjectileTypeId = (ushort)projectileId,
                        UniqueId = UniqueIndex,
                        OwnerId = owner.UniqueId,
                        TargetIds = targetIds,
                        PlayerIndex = owner.PlayerIndex,
                        LaneIndex = (byte)projectile.LaneIndex,
                        IsOnLane = projectile.IsOnLane,
                        WorldPosition = projectile.WorldPos,
                        TargetPosition = targetPosition,
                        OwnerHeroId = owner.Stats.HeroId
                    });
            }

            ActiveProjectiles.Add(projectile);

            UniqueIndex++;

            return projectile;
        }

        /// <summary>
        /// The paused event is raised on every call, even when the value does not change.
        /// </summary>
        public void Pause(bool isPaused)
        {
            IsPaused = isPaused;

            if (BattlePaused != null)
                BattlePaused(this, new BattlePausedEventArgs()
                {
                    IsPaused = isPaused
                });
        }

        /// <summary>
        /// Does nothing at all, not even a status change, when BattleEnded has no handler. A
        /// started match ends; a singleplayer match reports QuitLocal for the quitting player only.
        /// A multiplayer match reports a loss for the quitter and a win for each other player. A
        /// match still in Create reports Invalid, and any other status does nothing.
        /// </summary>
        public void Quit(byte playerIndex, QuitReason reason)
        {
            if (BattleEnded != null)
            {
                if (Status == MatchStatus.Started)
                {
                    Status = MatchStatus.Ended;
                    List<int> healthList = _getPlayersHealth();

                    if (IsSingleplayer)
                    {
                        BattleEnded(this, new BattleEndedEventArgs()
                        {
                            PlayerIndex = playerIndex,
                            Result = BattleResult.QuitLocal,
                            Duration = _timeSinceBattleStart,
                            PlayersHealthRemaining = healthList,
                        });
                    }
                    else
                    {
                        BattleEnded(this, new BattleEndedEventArgs()
                        {
                            PlayerIndex = playerIndex,
                            Result = BattleResult.Lose,
                            Reason = BattleEndReason.PlayerQuit,
                            Duration = _timeSinceBattleStart,
                            PlayersHealthRemaining = healthList,
                        });

                        BattleEndReason opponentOutReason;

                        // An unlisted reason throws only after Status is already Ended and the
                        // quitter's loss event has gone out.
                        switch (reason)
                        {
                            case QuitReason.Quit:
                                opponentOutReason = BattleEndReason.OpponentQuit;
                                break;
                            case QuitReason.Kicked:
                            case QuitReason.Disconnect:
                                opponentOutReason = BattleEndReason.OpponentDisconnected;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("reason", reason, null);
                        }
                        
                        foreach (Player player in Players)
                        {
                            if (player.PlayerIndex != playerIndex)
                            {
                                BattleEnded(this, new BattleEndedEventArgs()
                                {
                                    PlayerIndex = player.PlayerIndex,
                                    Result = BattleResult.Win,
                                    Reason = opponentOutReason,
                                    Duration = _timeSinceBattleStart,
                                    PlayersHealthRemaining = healthList,
                                });
                            }
                        }
                    }
                }
                else if (Status == MatchStatus.Create)
                {
                    // Match hasn't been started
                    BattleEnded(this, new BattleEndedEventArgs()
                        {
                            PlayerIndex = playerIndex,
                            Result = BattleResult.Invalid,
                            Duration = _timeSinceBattleStart
                        });
                }
            }
        }

        /// <summary>
        /// Excludes paused time, ended time and the tick that hits the time limit.
        /// </summary>
        public float GetTimeSinceBattleStart()
        {
            return _timeSinceBattleStart;
        }

        /// <summary>
        /// Includes every deltaTime passed to Simulate, including paused and ended ticks.
        /// </summary>
        public float GetTimeSinceBattleStartWithPause()
        {
            return _timeSinceBattleStartWithPause;
        }

        /// <summary>
        /// Players are kept with their stats restored. Once the map is gone, Ready, Map-based
        /// spawning and GetMapPath will throw NullReferenceException.
        /// </summary>
        public void Destroy()
        {
            CleanUp();
            _map = null; // make map null so when match ended we know we can't play with that match
        }

        /// <summary>
        /// Restores each player's health and mana and zeroes every cooldown. It then destroys
        /// projectiles, heroes and traps in that order and empties both active and staging lists.
        /// No removal events are raised. Status, pause, intro time, timers and the id counter are
        /// left alone.
        /// </summary>
        private void CleanUp()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                Player player = Players[i];
                player.CurrentHealth = player.InitialHealth;
                player.CurrentMana = player.InitialMana;

                for (int j = 0; j < player.Cooldown.Count; j++)
                {
                    player.Cooldown[j] = 0;
                }

                for (int j = 0; j < player.ComboCooldown.Count; j++)
                {
                    player.ComboCooldown[j] = 0;
                }
            }

            foreach (IProjectile projectile in ActiveProjectiles)
            {
                projectile.Destroy();
            }

            ActiveProjectiles.Clear();
            ProjectilesToBeRemoved.Clear();

            foreach (IHero hero in ActiveHeroes)
            {
                hero.Destroy();
            }

            ActiveHeroes.Clear();
            HeroesToBeRemoved.Clear();

            foreach (ITrap trap in ActiveTraps)
            {
                trap.Remove();
            }

            ActiveTraps.Clear();
            TrapsToBeRemoved.Clear();
        }

        /// <summary>
        /// Allows a new ready cycle. The ready count and flags are cleared, both timers are zeroed
        /// and CleanUp runs. Status is left as it is, and the next completed Ready sets it to
        /// Started and spawns the artifacts and default units again.
        /// </summary>
        public void Reset()
        {
            _readyPlayersCount = 0;

            foreach (Player player in Players)
                player.IsReady = false;

            _timeSinceBattleStart = 0;
            _timeSinceBattleStartWithPause = 0;

            CleanUp();

            if (BattleReset != null)
            {
                BattleReset(this, new BattleResetEventArgs());
            }
        }

        /// <summary>
        /// Forwards the ids as given; nothing is looked up.
        /// </summary>
        public void RaiseEffectAppliedEvent(ushort targetId, ushort heroId, ushort attackIndex, ushort effectIndex, ushort attackerUniqueId)
        {
            if (BattleEffectApplied == null)
                return;

            BattleEffectAppliedEventArgs args = new BattleEffectAppliedEventArgs()
                                                    {
                                                        TargetId = targetId,
                                                        OriginHeroId = heroId,
                                                        OriginAttackIndex = attackIndex,
                                                        OriginEffectIndex = effectIndex,
                                                        AttackerUniqueId = attackerUniqueId
                                                    };

            BattleEffectApplied(this, args);
        }

        /// <summary>
        /// SpeedMultiplier is read from the target at the moment of the call, after the effect is
        /// gone.
        /// </summary>
        public void RaiseEffectRemovedEvent(IHero target, BattleSkillEffectType type)
        {
            if (BattleEffectRemoved != null)
                BattleEffectRemoved(this, new BattleEffectRemovedEventArgs
                {
                    TargetId = target.UniqueId,
                    Type = type,
                    SpeedMultiplier = target.SpeedMultiplier,
                });
        }

        /// <summary>
        /// The args are built even without a handler. Attacker fields, including isImmunity, are
        /// filled only when an attacker is given, so isImmunity is dropped for attacker-less hits.
        /// </summary>
        public void RaiseHeroHitEvent(ushort targetId, int damage, IHero attacker = null, byte attackIndex = 0, bool isImmunity = false)
        {
            BattleHeroHitEventArgs args = new BattleHeroHitEventArgs()
            {
                Damage = damage,
                UniqueId = targetId
            };

            if (attacker != null)
            {
                args.AttackerUniqueId = attacker.UniqueId;
                args.AttackerHeroId = attacker.Stats.HeroId;
                args.AttackIndex = attackIndex;
                args.IsImmunity = isImmunity;
            }

            if (BattleHeroHit != null)
                BattleHeroHit(this, args);
        }

        /// <summary>
        /// Sends one hero's state at once and clears its IsDirty flag, so the next
        /// GetPeriodicalUpdate skips it unless it is marked again. Without a handler the flag is
        /// left set.
        /// </summary>
        public void RaiseHeroUpdateEvent(IHero hero)
        {
            if (BattleHeroUpdated == null)
                return;

            BattleHeroUpdateEventArgs args = new BattleHeroUpdateEventArgs
            {
                CurrentState = hero.CurrentState,
                LaneIndex = (byte)hero.LaneIndex,
                Position = hero.LanePosition,
                UniqueId = hero.UniqueId,
                PlayerIndex = hero.PlayerIndex,
                CurrentHealth = (ushort)hero.Health,
                Direction = hero.Direction,
                Flags = hero.Flags,
            };

            BattleHeroUpdated(this, args);
            hero.IsDirty = false;
        }

        /// <summary>
        /// Also clears IsDirty although the event carries only the id. A pending state change for
        /// this hero is then left out of the next periodic update.
        /// </summary>
        public void RaiseHeroResetAnimEvent(IHero hero)
        {
            if (BattleHeroResetAnim == null)
                return;

            BattleHeroResetAnimEventArgs args = new BattleHeroResetAnimEventArgs
            {
                UniqueId = hero.UniqueId,
            };

            BattleHeroResetAnim(this, args);
            hero.IsDirty = false;
        }

        /// <summary>
        /// These are plain delegate properties rather than events. Outside code can replace the
        /// handler list by assignment, and += works through get and set. Each raise site checks for
        /// null first.
        /// </summary>
        public EventHandler<BattleHeroSpawnSucceedEventArgs> BattleHeroSpawnSucceed { get; set; }
        public EventHandler<BattleHeroSpawnFailedEventArgs> BattleHeroSpawnFailed { get; set; }

        public EventHandler<BattleHeroUpdateEventArgs> BattleHeroUpdated { get; set; }
        public EventHandler<BattleReadyEventArgs> BattleReady { get; set; }

        public EventHandler<BattleStartedEventArgs> BattleStarted { get; set; }
        public EventHandler<BattlePausedEventArgs> BattlePaused { get; set; }
        public EventHandler<BattleEndedEventArgs> BattleEnded { get; set; }
        public EventHandler<BattleResetEventArgs> BattleReset { get; set; }

        public EventHandler<BattleMatchUpdateEventArgs> BattleUpdated { get; set; }
        public EventHandler<BattleObjectRemovedEventArgs> BattleObjectRemoved { get; set; }
        public EventHandler<BattleProjectileSpawnedEventArgs> BattleProjectileSpawned { get; set; }
        public EventHandler<BattleProjectileUpdateEventArgs> BattleProjectileUpdated { get; set; }
        public EventHandler<BattleTrapUpdateEventArgs> BattleTrapUpdated { get; set; }
        public EventHandler<BattleProjectileHitEventArgs> BattleProjectileHit { get; set; }
        public EventHandler<BattleEffectAppliedEventArgs> BattleEffectApplied { get; set; }
        public EventHandler<BattleEffectRemovedEventArgs> BattleEffectRemoved { get; set; }
        public EventHandler<BattleHeroStateChangeEventArgs> BattleHeroStateChanged { get; set; }
        public EventHandler<BattleTrapSpawnedEventArgs> BattleTrapSpawned { get; set; }
        public EventHandler<BattleArtifactHitEventArgs> BattleArtifactHit { get; set; }
        public EventHandler<BattleHeroHitEventArgs> BattleHeroHit { get; set; }
        public EventHandler<MatchSyncDataArgs> MatchSync { get; set; }
        public EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged { get; set; }
        public EventHandler<BattleHeroResetAnimEventArgs> BattleHeroResetAnim { get; set; }

        /// <summary>
        /// Forwards the old and new player index for a hero; this method changes nothing on the
        /// hero itself.
        /// </summary>
        public void RaisePlayerIndexChangedEvent(IHero hero, int oldIndex, int newIndex)
        {
            if (BattleHeroPlayerIndexChanged != null)
                BattleHeroPlayerIndexChanged(this, new BattleHeroPlayerIndexChangedArgs
                {
                    UniqueId = hero.UniqueId,
                    NewPlayerIndex = newIndex,
                    OldPlayerIndex = oldIndex,
                });
        }

        /// <summary>
        /// Only forwards the values; this method changes no hero state.
        /// </summary>
        public void RaiseHeroStateChangeEvent(ushort uniqueId, HeroStatus nextState, byte attackIndex, float lanePos, Domain.Vector3D direction, uint flags = 0)
        {
            if (BattleHeroStateChanged != null)
                BattleHeroStateChanged(this, new BattleHeroStateChangeEventArgs
                {
                    CurrentState = nextState,
                    UniqueId = uniqueId,
                    AttackIndex = attackIndex,
                    LanePos = lanePos,
                    Direction = direction,
                    Flags = flags,
                });
        }

        /// <summary>
        /// Looks up the active projectile by id to find its player, with a linear search. It falls
        /// back to player 0 when the projectile is no longer in the list.
        /// </summary>
        public void RaiseProjectileHitEvent(uint uniqueId, ProjectileStats stats)
        {
            IProjectile projectile = ActiveProjectiles.Find(p => p.UniqueId == uniqueId);
            RaiseProjectileHitEvent(uniqueId, stats, projectile != null ? projectile.PlayerIndex : 0);
        }

        /// <summary>
        /// playerIndex is cast to byte for the event.
        /// </summary>
        public void RaiseProjectileHitEvent(uint uniqueId, ProjectileStats stats, int playerIndex)
        {
            if (BattleProjectileHit != null)
                BattleProjectileHit(this, new BattleProjectileHitEventArgs
                {
                    UniqueId = uniqueId,
                    TypeId = (ushort)stats.ProjectileId,
                    PlayerIndex = (byte)playerIndex
                });
        }

        /// <summary>
        /// teamIndex and laneIndex are cast to byte; the damage is passed as given.
        /// </summary>
        public void RaiseArtifactHitEvent(int teamIndex, int playerIndex, int laneIndex, int damage)
        {
            if (BattleArtifactHit != null)
                BattleArtifactHit(this, new BattleArtifactHitEventArgs
                {
                    TeamIndex = (byte)teamIndex,
                    PlayerIndex = playerIndex,
                    LaneIndex = (byte)laneIndex,
                    Damage = damage,
                });
        }

        /// <summary>
        /// Builds a snapshot of all active objects' ids, owners and state. Heroes carry no
        /// position, traps carry a world position, and projectiles carry only identity.
        /// </summary>
        public MatchSyncDataArgs GetMatchSyncData()
        {
            MatchSyncDataArgs args = new MatchSyncDataArgs();

            foreach (IHero activeHero in ActiveHeroes)
            {
                args.Heroes.Add(new MatchSyncDataArgs.Hero
                {
                    HeroId = (ushort)activeHero.Stats.HeroId,
                    PlayerIndex = (short)activeHero.PlayerIndex,
                    LaneIndex = (byte)activeHero.LaneIndex,
                    UniqueId = activeHero.UniqueId,
                    State = activeHero.CurrentState,
                });
            }

            foreach (ITrap activeTrap in ActiveTraps)
            {
                args.Traps.Add(new MatchSyncDataArgs.Trap
                {
                    UniqueId = (ushort)activeTrap.UniqueId,
                    TrapId = (ushort)activeTrap.Info.TrapId,
                    PlayerIndex = (short)activeTrap.PlayerIndex,
                    WorldPos = activeTrap.WorldPosition,
                });
            }

            foreach (IProjectile activeProjectile in ActiveProjectiles)
            {
                args.Projectiles.Add(new MatchSyncDataArgs.Projectile
                {
                    UniqueId = (ushort)activeProjectile.UniqueId,
                    PlayerIndex = (short)activeProjectile.PlayerIndex,
                    ProjectileId = (ushort)activeProjectile.Stats.ProjectileId,
                });
            }

            return args;
        }

        /// <summary>
        /// Health values in PlayerIndex order, read at the moment of the call.
        /// </summary>
        private List<int> _getPlayersHealth()
        {
            List<int> healthList = new List<int>();
            
            for (int i = 0; i < Players.Count; i++)
            {
                healthList.Add(GetPlayer(i).CurrentHealth);
            }

            return healthList;
        }

        /// <summary>
        /// Returns the first path matching both the player and the lane, or null when none does.
        /// </summary>
        public PathInfo GetMapPath(int playerIndex, int laneIndex)
        {
            foreach (PathInfo path in Map.Paths)
            {
                if (path.PlayerIndex == playerIndex && path.LaneIndex == laneIndex)
                    return path;
            }

            return null;
        }
    }
}

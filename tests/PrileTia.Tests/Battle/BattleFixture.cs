/*
 * Builds a small two-lane battle and a two-player Match for tests, and records every event the
 * match raises so tests can check them by type. The constructor fills the hero, combo and trap
 * tables, lays out the map, creates and initialises the match and attaches the recorder. Only
 * after that does it add the players and, by default, ready both of them. Tests may change the
 * tables or map before spawning, and they drive time with Run, which ticks Simulate in fixed steps
 * while polling a stop condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Tests.Battle
{
    /// <summary>
    /// A two-lane map (lanes 20 long, player 1 walks them backwards), a few heroes, combos and
    /// traps, and a two-player match whose every event is recorded in Events.
    /// </summary>
    public class BattleFixture
    {
        public const int Soldier = 1, Brute = 2, Boss = 3, Stunner = 4, ArtifactId = 999;
        public const int HeroCombo = 50, TrapCombo = 60, LaneTrap = 70;

        public readonly Dictionary<int, HeroStats> Heroes = new Dictionary<int, HeroStats>();
        public readonly Dictionary<int, ComboInfo> Combos = new Dictionary<int, ComboInfo>();
        public readonly Dictionary<int, TrapInfo> Traps = new Dictionary<int, TrapInfo>();
        public readonly Dictionary<int, ProjectileStats> Projectiles = new Dictionary<int, ProjectileStats>();
        public readonly List<EventArgs> Events = new List<EventArgs>();
        public readonly MapInfo Map;
        public readonly Match Match;

        public BattleFixture(bool start = true, bool singleplayer = false, int health = 100)
        {
            Heroes[ArtifactId] = new HeroStats { HeroId = ArtifactId, Invisibility = BattleAttackType.Unblockable, Immunity = BattleAttackType.Artifact, CollisionRadius = 1 };
            // Each unit's second skill is Artifact-typed. Brute's -50 melee kills a 30-health
            // Soldier in one hit, and the -10 Artifact skill is what MatchTests sees land on the
            // enemy artifact as attack index 1.
            Heroes[Soldier] = Unit(Soldier, 30, Melee(-10), Melee(-10, BattleAttackType.Artifact));
            Heroes[Brute] = Unit(Brute, 100, Melee(-50), Melee(-10, BattleAttackType.Artifact));
            Heroes[Boss] = Unit(Boss, 500, Melee(-100));
            // Melee builds a new skill on every call, so adding the Stun effect here changes only
            // the Stunner.
            HeroSkillStats stun = Melee(-1);
            stun.Effects.Add(new SkillEffectStats { ClassName = "Stun", Type = BattleSkillEffectType.Stun, Duration = 1 });
            Heroes[Stunner] = Unit(Stunner, 30, stun);

            // The hero combo lists the Soldier and spawns a Brute; its one-second intro is the
            // pause that the combo test waits out.
            Combos[HeroCombo] = new ComboInfo { ComboId = HeroCombo, HeroIds = { Soldier }, SpawnId = Brute, Cooldown = 10, IntroDuration = 1 };
            Combos[TrapCombo] = new ComboInfo { ComboId = TrapCombo, Type = BattleComboType.Trap, HeroIds = { Stunner }, Cooldown = 10, UseWorldPos = true };
            Traps[TrapCombo] = new TrapInfo { TrapId = TrapCombo, Duration = 1 };
            // The offset is a lane fraction: 0.5 from an owner at lane position 0 puts the trap at
            // z 10 on the 20-long lane.
            Traps[LaneTrap] = new TrapInfo { TrapId = LaneTrap, SpawnOffsetFromOwner = 0.5f, CollisionRadius = 1, Duration = 1 };

            // Paths sit at index lane * 2 + playerIndex. Player 0 runs z 0 to 20 and player 1 the
            // reverse, so lane position 0.5 on lane 1 is world (10, 0, 10) for both players.
            Map = new MapInfo { LaneCount = 2, Paths = new PathInfo[4] };
            for (int lane = 0; lane < 2; lane++)
            {
                Vector3D home = new Vector3D(lane * 10, 0, 0), far = new Vector3D(lane * 10, 0, 20);
                Map.Paths[lane * 2] = new PathInfo { PlayerIndex = 0, LaneIndex = lane, Points = { home, far } };
                Map.Paths[lane * 2 + 1] = new PathInfo { PlayerIndex = 1, LaneIndex = lane, Points = { far, home } };
                Map.Artifacts.Add(new ArtifactInfo { PlayerIndex = 0, LaneIndex = lane, Position = home });
                Map.Artifacts.Add(new ArtifactInfo { PlayerIndex = 1, LaneIndex = lane, Position = far });
            }

            Match = new Match(Heroes, Combos, Projectiles, Traps);
            Match.Init(singleplayer, Map);
            // The recorder is attached before AddPlayer and Ready, so the ready, started and
            // default-spawn events all land in Events.
            RecordAll(Match, Events);

            // Both players share one deck: slot 0 is the Soldier and slot 1 the Stunner. Only
            // player 0 gets combos, at slots 0 and 1. The 10 is the mana that tests read back as a
            // full CurrentMana.
            List<HeroStats> deck = new List<HeroStats> { Heroes[Soldier], Heroes[Stunner] };
            Match.AddPlayer(0, health, 10, deck, new List<ComboInfo> { Combos[HeroCombo], Combos[TrapCombo] });
            Match.AddPlayer(1, health, 10, deck, new List<ComboInfo>());
            if (start) Start();
        }

        public void Start()
        {
            Match.Ready(0);
            Match.Ready(1);
        }

        public static HeroSkillStats Melee(int damage, BattleAttackType type = BattleAttackType.Melee)
        {
            return new HeroSkillStats { ClassName = "GenericAttack", TargetType = BattleTargetFilter.Enemy, LaneFilterType = BattleTargetLaneFilter.Same, Type = type, Damage = damage, Range = 1, CosArc = -1, CycleLength = 1, Hits = { 0.5f } };
        }

        public static HeroStats Unit(int id, int health, params HeroSkillStats[] skills)
        {
            // Speed 5 on a 20-long lane is 0.25 lane per second, which is the 0.125 seen in half a
            // second. Mana 3 and Recharge 2 are the spawn cost (10 to 7) and the slot cooldown
            // that the spawn test reads.
            return new HeroStats
            {
                HeroId = id, Health = health, Mana = 3, Recharge = 2, Speed = 5, CollisionRadius = 0.5f, SpawnDuration = 0.5f, DeathDuration = 0.5f,
                SpawnClass = "Spawn", MoveClass = "Move", AttackClass = "Attack", IdleClass = "Idle", Skills = skills.ToList()
            };
        }

        /// <summary>
        /// Handles every event of the match by adding its args to events.
        /// </summary>
        public static void RecordAll(Match match, List<EventArgs> events)
        {
            // Only EventHandler<T> properties are picked. SetValue replaces any handler already
            // set rather than adding to it.
            foreach (var property in typeof(Match).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(EventHandler<>)))
            {
                // GetMethod with only a name finds public methods, so Record must stay public
                // static.
                var record = typeof(BattleFixture).GetMethod(nameof(Record)).MakeGenericMethod(property.PropertyType.GetGenericArguments()[0]);
                // CreateDelegate binds events as Record's first parameter, which leaves (sender,
                // args) to match the handler.
                property.SetValue(match, Delegate.CreateDelegate(property.PropertyType, events, record));
            }
        }

        public static void Record<T>(List<EventArgs> events, object sender, T args) where T : EventArgs
        {
            events.Add(args);
        }

        public List<T> Of<T>() where T : EventArgs
        {
            return Events.OfType<T>().ToList();
        }

        /// <summary>
        /// Ticks the match by dt until done() holds or maxSeconds pass; returns whether done() held.
        /// </summary>
        public bool Run(float maxSeconds, Func<bool> done = null, float dt = 0.1f, Action tick = null)
        {
            // done is checked before each tick and once more after the loop, so a condition met on
            // the last tick still returns true. With maxSeconds 1 and dt 0.25, t takes the values
            // 0, 0.25, 0.5 and 0.75, which gives four Simulate calls.
            for (float t = 0; t < maxSeconds; t += dt)
            {
                if (done != null && done()) return true;
                Match.Simulate(dt);
                if (tick != null) tick();
            }

            return done != null && done();
        }
    }
}

/*
 * Exercises the battle rules through BattleFixture. Each test builds a fresh fixture and drives
 * the match either by calling its commands directly or by ticking Simulate through Run. It then
 * checks the recorded events and the match, player and hero state. Custom heroes are first added
 * to the fixture's Heroes table and then spawned by id, often pinned with SetPosition or Speed 0
 * so that distances are exact. Lane positions run along each player's 20-long path, so 0.05 of a
 * lane is one world unit.
 */
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Projectiles;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using Xunit;
using static PrileTia.Tests.Battle.BattleFixture;

namespace PrileTia.Tests.Battle
{
    public class MatchTests
    {
        /// <summary>
        /// The fixture starts unstarted so the default spawn can be set before Ready. A second
        /// AddPlayer for index 0 is refused with -1, and a repeated Ready from one player does not
        /// start the match. The default Soldier at lane 1, position 0.5, lands at (10, 0, 10), and
        /// there is one artifact per player per lane.
        /// </summary>
        [Fact]
        public void ReadyStartsTheMatchWithArtifactsAndDefaultSpawns()
        {
            var f = new BattleFixture(start: false);
            f.Map.DefaultSpawn = new List<DefaultSpawnInfo> { new DefaultSpawnInfo { PlayerIndex = 1, SpawnId = Soldier, LaneIndex = 1, LanePos = 0.5f } };
            Assert.Equal(-1, f.Match.AddPlayer(0, 100, 10, new List<HeroStats>(), new List<ComboInfo> { f.Combos[HeroCombo] }));

            f.Match.Ready(0);
            f.Match.Ready(0);
            Assert.Equal(MatchStatus.Create, f.Match.Status);
            f.Match.Ready(1);

            Assert.Equal(MatchStatus.Started, f.Match.Status);
            Assert.Single(f.Of<BattleReadyEventArgs>());
            Assert.Single(f.Of<BattleStartedEventArgs>());
            Assert.Equal(4, f.Match.ActiveHeroes.OfType<Artifact>().Count());
            IHero guard = f.Match.ActiveHeroes.Single(h => h is Hero);
            Assert.Equal(new Vector3D(10, 0, 10), guard.WorldPosition);
            Assert.Equal(1, f.Of<BattleHeroSpawnSucceedEventArgs>().Single().PlayerIndex);
        }

        /// <summary>
        /// Before Ready, Spawn raises nothing, not even a failure. A success costs 3 mana and sets
        /// the slot's cooldown to 2. The four refusals, in order, are: slot 0 still cooling, slot 5
        /// past the two-card deck, 2 mana against a cost of 3, and a spawn while paused. With both
        /// flags set, one slot spawns twice in a row and mana stays at 10.
        /// </summary>
        [Fact]
        public void SpawnTakesManaAndCooldownAndRefusesWhatItChecks()
        {
            var f = new BattleFixture(start: false);
            f.Match.Spawn(0, 0, 0, false, Vector3D.Zero);
            Assert.Empty(f.Events);

            f.Start();
            Player p = f.Match.Players[0];
            f.Match.Spawn(0, 0, 1, false, Vector3D.Zero);
            var spawned = f.Of<BattleHeroSpawnSucceedEventArgs>().Single();
            Assert.True(spawned.SpawnedByPlayer);
            Assert.Equal(1, spawned.LaneIndex);
            Assert.Equal(7, p.CurrentMana);
            Assert.Equal(2f, p.Cooldown[0]);

            f.Match.Spawn(0, 0, 0, false, Vector3D.Zero);
            f.Match.Spawn(0, 5, 0, false, Vector3D.Zero);
            p.CurrentMana = 2;
            f.Match.Spawn(0, 1, 0, false, Vector3D.Zero);
            p.CurrentMana = 10;
            f.Match.Pause(true);
            f.Match.Spawn(0, 1, 0, false, Vector3D.Zero);
            Assert.Equal(new byte[] { 0, 5, 1, 1 }, f.Of<BattleHeroSpawnFailedEventArgs>().Select(e => e.SlotIndex));

            f.Match.NoManaCost = f.Match.NoCooldown = true;
            f.Match.Pause(false);
            f.Match.Spawn(0, 1, 0, false, Vector3D.Zero);
            f.Match.Spawn(0, 1, 0, false, Vector3D.Zero);
            Assert.Equal(3, f.Of<BattleHeroSpawnSucceedEventArgs>().Count);
            Assert.Equal(10, p.CurrentMana);
        }

        /// <summary>
        /// In singleplayer, force lets the same slot spawn twice with zero mana.
        /// </summary>
        [Fact]
        public void SingleplayerForceSkipsManaAndCooldown()
        {
            var f = new BattleFixture(singleplayer: true);
            f.Match.Players[0].CurrentMana = 0;
            f.Match.Spawn(0, 0, 0, true, Vector3D.Zero);
            f.Match.Spawn(0, 0, 0, true, Vector3D.Zero);
            Assert.Equal(2, f.Of<BattleHeroSpawnSucceedEventArgs>().Count);
        }

        /// <summary>
        /// The combo's Brute is flagged IsCombo. The combo slot gets its cooldown of 10, and deck
        /// slot 0, the Soldier, gets its own 2. The repeat and the unknown combo slot 7 both fail
        /// as combo failures. Running 1.05 seconds outlasts the 1-second intro, and the clock that
        /// counts paused time then runs ahead.
        /// </summary>
        [Fact]
        public void HeroComboPausesForItsIntroAndStartsCooldowns()
        {
            var f = new BattleFixture();
            f.Match.SpawnCombo(0, 0, 0, Vector3D.Zero, false);

            var e = f.Of<BattleHeroSpawnSucceedEventArgs>().Single();
            Assert.True(e.IsCombo);
            Assert.Equal(Brute, e.HeroId);
            Assert.Equal(10f, f.Match.Players[0].ComboCooldown[0]);
            Assert.Equal(2f, f.Match.Players[0].Cooldown[0]);
            Assert.True(f.Match.IsPaused);

            f.Match.SpawnCombo(0, 0, 0, Vector3D.Zero, false);
            f.Match.SpawnCombo(0, 7, 0, Vector3D.Zero, false);
            Assert.All(f.Of<BattleHeroSpawnFailedEventArgs>(), a => Assert.True(a.IsCombo));
            Assert.Equal(2, f.Of<BattleHeroSpawnFailedEventArgs>().Count);

            f.Run(1.05f);
            Assert.False(f.Match.IsPaused);
            Assert.True(f.Match.GetTimeSinceBattleStartWithPause() > f.Match.GetTimeSinceBattleStart());
        }

        [Fact]
        public void TrapComboPlacesAnOwnerlessTrapThatExpires()
        {
            var f = new BattleFixture();
            // With no handler on trap-spawn events, the combo still places its trap exactly at the
            // given position. The trap is removed within two seconds of its one-second duration.
            f.Match.BattleTrapSpawned = null;
            f.Match.SpawnCombo(0, 1, 0, new Vector3D(3, 0, 4), false);

            Assert.Equal(new Vector3D(3, 0, 4), f.Match.ActiveTraps.Single().WorldPosition);
            Assert.True(f.Run(2, () => f.Match.ActiveTraps.Count == 0));
            Assert.Equal(BattleObjectType.Trap, f.Of<BattleObjectRemovedEventArgs>().Single().Type);
        }

        /// <summary>
        /// SpawnBoss succeeds before the start, and player 1's boss appears at (0, 0, 20), where
        /// player 1's lane 0 path begins.
        /// </summary>
        [Fact]
        public void BossSpawnsOutsideTheRules()
        {
            var f = new BattleFixture(start: false);
            f.Match.SpawnBoss(1, Boss, 0, Vector3D.Zero);
            var e = f.Of<BattleHeroSpawnSucceedEventArgs>().Single();
            Assert.True(e.IsBoss);
            Assert.Equal(new Vector3D(0, 0, 20), e.Position);
        }

        /// <summary>
        /// After 0.6 seconds the Brute has left its 0.5-second spawn and is moving. In the next 0.5
        /// seconds it covers 0.125 of the lane. One -50 hit kills the Soldier, whose single -10 hit
        /// leaves the Brute at 90. The Brute then strikes player 1's lane 0 artifact with attack
        /// index 1, taking that player from 100 to 90.
        /// </summary>
        [Fact]
        public void HeroesWalkFightDieAndHitTheArtifact()
        {
            var f = new BattleFixture();
            IHero brute = f.Match.SpawnHeroById(0, Brute, 0);
            f.Match.Spawn(1, 0, 0, false, Vector3D.Zero);
            // The test relies on the newest hero being last in ActiveHeroes.
            IHero soldier = f.Match.ActiveHeroes.Last();

            f.Run(0.6f);
            Assert.Equal(HeroStatus.Move, brute.CurrentState);
            float before = brute.LanePosition;
            f.Run(0.5f);
            Assert.Equal(before + 0.125f, brute.LanePosition, 3);

            Assert.True(f.Run(5, () => soldier.CurrentState == HeroStatus.Dead));
            var hit = f.Of<BattleHeroHitEventArgs>().First(h => h.UniqueId == soldier.UniqueId);
            Assert.Equal(-50, hit.Damage);
            Assert.Equal(brute.UniqueId, hit.AttackerUniqueId);
            Assert.Contains(f.Of<BattleHeroStateChangeEventArgs>(), s => s.UniqueId == brute.UniqueId && s.CurrentState == HeroStatus.Attacking && s.AttackIndex == 0);
            Assert.Equal(90, brute.Health);

            Assert.True(f.Run(10, () => f.Of<BattleArtifactHitEventArgs>().Any()));
            Assert.DoesNotContain(soldier, f.Match.ActiveHeroes);
            Assert.Contains(f.Of<BattleObjectRemovedEventArgs>(), r => r.UniqueId == soldier.UniqueId && r.Type == BattleObjectType.Hero);
            var artifactHit = f.Of<BattleArtifactHitEventArgs>().Single();
            Assert.Equal((1, 0, -10), (artifactHit.PlayerIndex, artifactHit.LaneIndex, artifactHit.Damage));
            Assert.Equal(90, f.Match.Players[1].CurrentHealth);
            Assert.Contains(f.Of<BattleHeroStateChangeEventArgs>(), s => s.UniqueId == brute.UniqueId && s.AttackIndex == 1);
        }

        /// <summary>
        /// With ChargeSpeed 20 and MaxUses 1, the charger runs the whole lane past the enemy pinned
        /// at 0.5, lands a single -5 hit and is Idle within a second after reaching 1.
        /// </summary>
        [Fact]
        public void ChargeRunsDownTheLaneHittingEachEnemyOnce()
        {
            var f = new BattleFixture();
            var charge = new HeroSkillStats { ClassName = "Charge", TargetType = BattleTargetFilter.Enemy, LaneFilterType = BattleTargetLaneFilter.Same, Type = BattleAttackType.Melee, Damage = -5, Range = 1, ChargeSpeed = 20, MaxUses = 1 };
            f.Heroes[5] = Unit(5, 30, charge);
            IHero charger = f.Match.SpawnHeroById(0, 5, 0);
            IHero enemy = f.Match.SpawnHeroById(1, Soldier, 0);
            enemy.SetPosition(0.5f);

            Assert.True(f.Run(3, () => charger.LanePosition >= 1f));
            Assert.Equal(-5, f.Of<BattleHeroHitEventArgs>().Single(h => h.AttackerUniqueId == charger.UniqueId).Damage);
            Assert.True(f.Run(1, () => charger.CurrentState == HeroStatus.Idle));
        }

        /// <summary>
        /// At 10 health, one -10 artifact strike down lane 1 ends the match. Both end events carry
        /// the remaining health (10, 0), and a further second of ticking leaves the clock where it
        /// stopped.
        /// </summary>
        [Fact]
        public void MatchEndsWhenAPlayersHealthReachesZero()
        {
            var f = new BattleFixture(health: 10);
            f.Match.SpawnHeroById(0, Brute, 1);

            Assert.True(f.Run(10, () => f.Match.Status == MatchStatus.Ended));
            var ends = f.Of<BattleEndedEventArgs>();
            Assert.Equal(BattleResult.Lose, ends.Single(e => e.PlayerIndex == 1).Result);
            Assert.Equal(BattleResult.Win, ends.Single(e => e.PlayerIndex == 0).Result);
            Assert.Equal(new List<int> { 10, 0 }, ends[0].PlayersHealthRemaining);
            Assert.Contains(f.Of<BattleMatchUpdateEventArgs>(), u => u.PlayerIndex == 1 && u.Health == 0);

            float time = f.Match.GetTimeSinceBattleStart();
            f.Run(1);
            Assert.Equal(time, f.Match.GetTimeSinceBattleStart());
        }

        /// <summary>
        /// With 0.25-second ticks against a limit of 1, four ticks bring the clock to 1 and the
        /// match is still running, so it ends on the fifth tick. At 100 health each the result is a
        /// draw; with player 1 at 50, player 0 wins on health.
        /// </summary>
        [Theory]
        [InlineData(100, BattleResult.Draw, BattleResult.Draw)]
        [InlineData(50, BattleResult.Win, BattleResult.Lose)]
        public void MatchEndsByTimeLimit(int health1, BattleResult result0, BattleResult result1)
        {
            var f = new BattleFixture();
            f.Match.TimeLimit = 1;
            f.Match.Players[1].CurrentHealth = health1;

            f.Run(1.0f, dt: 0.25f);
            Assert.Equal(MatchStatus.Started, f.Match.Status);
            f.Match.Simulate(0.25f);

            Assert.Equal(MatchStatus.Ended, f.Match.Status);
            Assert.Equal(new[] { result0, result1 }, f.Of<BattleEndedEventArgs>().OrderBy(e => e.PlayerIndex).Select(e => e.Result));
        }

        /// <summary>
        /// A started multiplayer quit makes the quitter lose and gives the other player a win whose
        /// reason follows the quit reason. A singleplayer quit gives QuitLocal, and quitting before
        /// the start gives Invalid; neither raises a second end event. In every row ends[0] belongs
        /// to the quitter.
        /// </summary>
        [Theory]
        [InlineData(false, true, QuitReason.Quit, BattleResult.Lose, BattleEndReason.OpponentQuit)]
        [InlineData(false, true, QuitReason.Disconnect, BattleResult.Lose, BattleEndReason.OpponentDisconnected)]
        [InlineData(true, true, QuitReason.Quit, BattleResult.QuitLocal, null)]
        [InlineData(false, false, QuitReason.Quit, BattleResult.Invalid, null)]
        public void QuitEndsTheMatch(bool singleplayer, bool started, QuitReason reason, BattleResult quitter, BattleEndReason? other)
        {
            var f = new BattleFixture(started, singleplayer);
            f.Match.Quit(0, reason);

            var ends = f.Of<BattleEndedEventArgs>();
            Assert.Equal(quitter, ends[0].Result);
            Assert.Equal(0, ends[0].PlayerIndex);
            if (other != null)
                Assert.Equal((1, BattleResult.Win, other.Value), (ends[1].PlayerIndex, ends[1].Result, ends[1].Reason));
            else
                Assert.Single(ends);
        }

        /// <summary>
        /// The spawn gives Reset mana and a cooldown to undo. While paused, one second of Run
        /// leaves the clock at 0. Reset then clears heroes, refills mana to 10 and zeroes both the
        /// cooldowns and the clock.
        /// </summary>
        [Fact]
        public void PauseStopsTimeAndResetRestoresPlayers()
        {
            var f = new BattleFixture();
            f.Match.Spawn(0, 0, 0, false, Vector3D.Zero);
            f.Match.Pause(true);
            f.Run(1);
            Assert.Equal(0f, f.Match.GetTimeSinceBattleStart());
            Assert.True(f.Of<BattlePausedEventArgs>().Single().IsPaused);

            f.Match.Pause(false);
            f.Run(1);
            f.Match.Reset();

            Assert.Empty(f.Match.ActiveHeroes);
            Assert.Equal(10, f.Match.Players[0].CurrentMana);
            Assert.Equal(0f, f.Match.Players[0].Cooldown[0]);
            Assert.Equal(0f, f.Match.GetTimeSinceBattleStart());
            Assert.Single(f.Of<BattleResetEventArgs>());
        }

        /// <summary>
        /// Each GetPeriodicalUpdate raises one match update per player in index order. The new
        /// Soldier's hero update appears only on the first call, at 30 health and still in Spawn
        /// because no time has passed. Sync data holds five heroes: four artifacts plus the
        /// Soldier. PlayerRegen adds 2 mana per call up to 10, so mana goes from 7 to 9 and then to
        /// 10.
        /// </summary>
        [Fact]
        public void PeriodicUpdateSendsPlayersAndDirtyHeroes()
        {
            var f = new BattleFixture();
            f.Match.Spawn(0, 0, 0, false, Vector3D.Zero);
            f.Match.GetPeriodicalUpdate();
            f.Match.GetPeriodicalUpdate();

            Assert.Equal(new[] { 0, 1, 0, 1 }, f.Of<BattleMatchUpdateEventArgs>().Select(u => u.PlayerIndex));
            Assert.Equal(7, f.Of<BattleMatchUpdateEventArgs>()[0].Mana);
            var heroUpdate = f.Of<BattleHeroUpdateEventArgs>().Single();
            Assert.Equal((30, HeroStatus.Spawn), (heroUpdate.CurrentHealth, heroUpdate.CurrentState));
            Assert.Equal(5, f.Match.GetMatchSyncData().Heroes.Count);

            f.Match.PlayerRegen();
            Assert.Equal(9, f.Match.Players[0].CurrentMana);
            f.Match.PlayerRegen();
            Assert.Equal(10, f.Match.Players[0].CurrentMana);
        }

        /// <summary>
        /// The Stunner (deck slot 1) meets the enemy Soldier on lane 0. Its 1-second Stun wears
        /// off, and the Soldier goes back to Attacking.
        /// </summary>
        [Fact]
        public void StunEffectHoldsTheTargetAndWearsOff()
        {
            var f = new BattleFixture();
            f.Match.Spawn(0, 1, 0, false, Vector3D.Zero);
            f.Match.Spawn(1, 0, 0, false, Vector3D.Zero);
            IHero soldier = f.Match.ActiveHeroes.Last();

            Assert.True(f.Run(5, () => soldier.CurrentState == HeroStatus.Stun));
            Assert.Equal(soldier.UniqueId, f.Of<BattleEffectAppliedEventArgs>().First().TargetId);
            Assert.Equal(BattleSkillEffectType.Stun, soldier.AppliedSkillEffectTypes);

            Assert.True(f.Run(2, () => f.Of<BattleEffectRemovedEventArgs>().Any()));
            var removed = f.Of<BattleEffectRemovedEventArgs>()[0];
            Assert.Equal((soldier.UniqueId, BattleSkillEffectType.Stun), (removed.TargetId, removed.Type));
            Assert.Equal(HeroStatus.Attacking, soldier.CurrentState);
        }

        /// <summary>
        /// After Destroy, removing the already-spent Stun must leave no effect flags set.
        /// </summary>
        [Fact]
        public void ADestroyedHeroKeepsNoSpentEffectForATrapToRemoveAgain()
        {
            var f = new BattleFixture();
            IHero soldier = f.Match.SpawnHeroById(1, Soldier, 0);
            soldier.ApplySkillEffect(soldier, 0, 0, new SkillEffectStats { ClassName = "Stun", Type = BattleSkillEffectType.Stun }).WantsRemove = true;

            soldier.Destroy();
            soldier.RemoveSkillEffects(BattleSkillEffectType.Stun);
            Assert.Equal(0, (int)soldier.AppliedSkillEffectTypes);
        }

        /// <summary>
        /// Hero 6 is slow (0.5) so the wraith reaches it, and it is immune to Possess, so the hit
        /// is flagged IsImmunity. The wraith then moves again and is not left Undetectable.
        /// </summary>
        [Fact]
        public void PossessThatFailsOnAnImmuneTargetLeavesTheOwnerFree()
        {
            var f = new BattleFixture();
            var possess = new HeroSkillStats { ClassName = "Possess", TargetType = BattleTargetFilter.Enemy, LaneFilterType = BattleTargetLaneFilter.Same, Type = BattleAttackType.Possess, Range = 1, CosArc = -1, Cooldown = 10, CycleLength = 1, Hits = { 0.5f }, MaxUses = 1 };
            f.Heroes[5] = Unit(5, 100, possess);
            f.Heroes[6] = Unit(6, 100);
            f.Heroes[6].Speed = 0.5f;
            f.Heroes[6].Immunity = BattleAttackType.Possess;
            IHero wraith = f.Match.SpawnHeroById(0, 5, 0);
            IHero target = f.Match.SpawnHeroById(1, 6, 0);

            Assert.True(f.Run(8, () => f.Of<BattleHeroHitEventArgs>().Any(h => h.UniqueId == target.UniqueId && h.IsImmunity)));
            Assert.True(f.Run(1, () => wraith.CurrentState == HeroStatus.Move));
            Assert.NotEqual(BattleAttackType.Undetectable, wraith.CurrentInvisibility);
        }

        /// <summary>
        /// Both Onis stand still at 0.5. With MaxUses 2 against two Soldiers, Run stops once the
        /// Oni's hit count is exactly 2.
        /// </summary>
        [Fact]
        public void ChompCountsEachCastOnceAgainstMaxUsesAndTakesNoOwnerAsAlly()
        {
            // A still Oni mid-lane for player 0, whose chomp takes the given targets.
            IHero Oni(BattleFixture fixture, BattleTargetFilter targets, int maxUses)
            {
                var chomp = new HeroSkillStats { ClassName = "Chomp", TargetType = targets, LaneFilterType = BattleTargetLaneFilter.Same, Type = BattleAttackType.Melee, Damage = -100, Range = 1, CosArc = -1, CycleLength = 1, Hits = { 0.5f }, MaxUses = maxUses };
                fixture.Heroes[5] = Unit(5, 100, chomp);
                fixture.Heroes[5].Speed = 0;
                IHero spawned = fixture.Match.SpawnHeroById(0, 5, 0);
                spawned.SetPosition(0.5f);
                return spawned;
            }

            var f = new BattleFixture();
            IHero oni = Oni(f, BattleTargetFilter.Enemy, 2);
            f.Match.SpawnHeroById(1, Soldier, 0);
            f.Match.SpawnHeroById(1, Soldier, 0);
            Assert.True(f.Run(10, () => f.Of<BattleHeroHitEventArgs>().Count(h => h.AttackerUniqueId == oni.UniqueId) == 2));

            // An Ally chomp takes the ally beside the Oni, not the Oni itself.
            f = new BattleFixture();
            oni = Oni(f, BattleTargetFilter.Ally, 1);
            f.Heroes[6] = Unit(6, 100);
            f.Heroes[6].Speed = 0;
            IHero ally = f.Match.SpawnHeroById(0, 6, 0);
            // 0.49 puts the ally 0.01 of the lane, or 0.2 world units, from the Oni.
            ally.SetPosition(0.49f);
            Assert.True(f.Run(10, () => f.Of<BattleHeroHitEventArgs>().Any(h => h.AttackerUniqueId == oni.UniqueId)));
            // Single proves the Ally chomp hit exactly one hero, and that hero is the ally.
            Assert.Equal(ally.UniqueId, f.Of<BattleHeroHitEventArgs>().Single(h => h.AttackerUniqueId == oni.UniqueId).UniqueId);
        }

        /// <summary>
        /// RadiusSq 4 means a radius of 2 world units. The hero at 0.325 is 0.175 of the lane from
        /// the bomb, which is 3.5 units; 3.5 squared is 12.25, above 4, so that hero is spared. A
        /// radius read as 4 would have reached it.
        /// </summary>
        [Fact]
        public void ExplodeOnTouchReadsItsRadiusAsSquared()
        {
            var f = new BattleFixture();
            var explode = new HeroSkillStats { ClassName = "ExplodeOnTouch", TargetType = BattleTargetFilter.Enemy, LaneFilterType = BattleTargetLaneFilter.Same, Type = BattleAttackType.Melee, Damage = -5, Range = 1, CosArc = -1, CycleLength = 0.5f, Hits = { 0.5f }, MaxUses = 1, Extra = new { RadiusSq = 4 } };
            f.Heroes[5] = Unit(5, 100, explode);
            f.Heroes[5].Speed = 0;
            f.Heroes[6] = Unit(6, 100);
            f.Heroes[6].Speed = 0;
            IHero bomb = f.Match.SpawnHeroById(0, 5, 0);
            bomb.SetPosition(0.5f);
            IHero near = f.Match.SpawnHeroById(1, Soldier, 0);
            IHero far = f.Match.SpawnHeroById(1, 6, 0);
            far.SetPosition(0.325f);

            Assert.True(f.Run(5, () => f.Of<BattleHeroHitEventArgs>().Any(h => h.AttackerUniqueId == bomb.UniqueId)));
            Assert.Contains(f.Of<BattleHeroHitEventArgs>(), h => h.AttackerUniqueId == bomb.UniqueId && h.UniqueId == near.UniqueId);
            Assert.DoesNotContain(f.Of<BattleHeroHitEventArgs>(), h => h.AttackerUniqueId == bomb.UniqueId && h.UniqueId == far.UniqueId);
        }

        [Fact]
        public void LaneProjectilesTravelFromWhereTheyStartAndHitByTheSkillsLaneFilter()
        {
            var f = new BattleFixture();
            f.Projectiles[1] = new ProjectileStats { ProjectileId = 1, Class = "RedBoy2PathFollowProjectile", Speed = 2, MaxTravelDist = 0.3f, MaxHits = 2 };
            f.Projectiles[2] = new ProjectileStats { ProjectileId = 2, Class = "HadesLaneProjectile", Speed = 10, MaxTravelDist = 1, CollisionRadius = 1, SpawnType = BattleSpawnType.Trap };
            var anyLane = Melee(-7);
            anyLane.LaneFilterType = BattleTargetLaneFilter.All;
            f.Heroes[5] = Unit(5, 30, anyLane);
            f.Heroes[5].Speed = 0;
            f.Heroes[6] = Unit(6, 100);
            f.Heroes[6].Speed = 0;
            IHero owner = f.Match.SpawnHeroById(0, 5, 0);

            // The spear starts at (0, 0, 10), mid lane 0, instead of at its owner. It must still
            // be flying after one second and be gone within four more.
            var spear = (IProjectile)f.Match.SpawnById(owner, 0, BattleSpawnType.Projectile, 1, 0, null, new Vector3D(0, 0, 10));
            f.Run(1);
            Assert.Contains(spear, f.Match.ActiveProjectiles);
            Assert.True(f.Run(4, () => !f.Match.ActiveProjectiles.Contains(spear)));

            IHero enemy = f.Match.SpawnHeroById(1, 6, 0);
            enemy.SetPosition(0.5f);
            // No position is passed here. The hit carries -7, the owner skill's damage, since the
            // projectile stats set none.
            f.Match.SpawnById(owner, 0, BattleSpawnType.Projectile, 2);
            Assert.True(f.Run(3, () => f.Of<BattleHeroHitEventArgs>().Any(h => h.UniqueId == enemy.UniqueId && h.Damage == -7)));
        }

        /// <summary>
        /// The owner is at lane position 0, so the 0.5 offset puts the trap at z 10 on the pinned
        /// enemy. The -10 is the owner's melee damage because the trap sets none. Single shows the
        /// enemy is hit once, which leaves 30 - 10 = 20 health.
        /// </summary>
        [Fact]
        public void TrapHitsEachHeroInsideOnceAndExpires()
        {
            var f = new BattleFixture();
            IHero owner = f.Match.SpawnHeroById(0, Soldier, 0);
            IHero enemy = f.Match.SpawnHeroById(1, Soldier, 0);
            enemy.SetPosition(0.5f);

            f.Match.SpawnTrap(owner, 0, LaneTrap);
            var spawned = f.Of<BattleTrapSpawnedEventArgs>().Single();
            Assert.Equal((owner.UniqueId, new Vector3D(0, 0, 10)), (spawned.OwnerId, spawned.WorldPos));

            Assert.True(f.Run(2, () => f.Match.ActiveTraps.Count == 0));
            var hit = f.Of<BattleHeroHitEventArgs>().Single();
            Assert.Equal((enemy.UniqueId, owner.UniqueId, -10), (hit.UniqueId, hit.AttackerUniqueId, hit.Damage));
            Assert.Equal(20, enemy.Health);
        }
    }
}

/*
 * The test registers each GameDataRepo entry of repo.config.txt by reflection and feeds it its
 * file. It then checks that every class the data names exists in the BattleLogic assembly. Finally
 * it simulates a two-player Match on the loaded data until the match reports Ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Tests.Client;
using Xunit;

namespace PrileTia.Tests.Battle
{
    public class ShippedDataTests
    {
        /// <summary>
        /// Loads the game data of 002_PrileTia/Resources as the client's loader does, then gives both players every shipped
        /// hero and combo on map_1 and spawns them all, wave after wave, until the match ends.
        /// </summary>
        [Fact]
        public void EveryShippedHeroAndComboPlaysAMatchToItsEnd()
        {
            string resources = Path.Combine(PlayerProcess.RepoRoot, "002_PrileTia", "Resources");
            // Entries are separated by ';' and their fields by ','. The fields are an id,
            // GameDataRepo, the name of a public static GameDataRepo method, and a file path under
            // Resources. Entries with fewer than four fields or another second field are skipped.
            foreach (string entry in File.ReadAllText(Path.Combine(resources, "repo.config.txt")).Split(';'))
            {
                string[] part = entry.Split(',').Select(s => s.Trim()).ToArray();
                if (part.Length < 4 || part[1] != "GameDataRepo") continue;
                int id = int.Parse(part[0]);
                // The method is invoked with (id, path) and must register the repo, because the
                // next line looks it up by id and passes the file's text to its LoadCallback.
                typeof(GameDataRepo).GetMethod(part[2]).Invoke(null, new object[] { id, part[3] });
                RepoManager.GetRepoInfoByID(id).LoadCallback(id, File.ReadAllText(Path.Combine(resources, part[3])));
            }

            var heroes = GameDataRepo.Repo_HeroStats;
            var named = new List<string>();
            foreach (var hero in heroes.Values)
            {
                named.Add("Heroes." + hero.HeroClass);
                named.AddRange(new[] { hero.SpawnClass, hero.MoveClass, hero.AttackClass, hero.IdleClass, hero.DeathClass }.Select(c => "States." + c));
                named.AddRange(hero.Skills.Select(s => "Skills." + s.ClassName));
                named.AddRange(hero.Skills.SelectMany(s => s.Effects).Select(e => "SkillEffects." + e.ClassName));
            }
            named.AddRange(GameDataRepo.Repo_ProjectileStats.Values.Select(p => "Projectiles." + p.Class));
            named.AddRange(GameDataRepo.Repo_TrapInfo.Values.Select(t => "Traps." + t.ClassName));
            // A null or empty class field yields a name ending in '.', such as "States.", and such
            // names are skipped. Every other name must resolve to a type under
            // PrileTia.Nornelia.BattleLogic. Distinct lists each missing type once.
            Assert.Empty(named.Where(n => !n.EndsWith(".") && typeof(Match).Assembly.GetType("PrileTia.Nornelia.BattleLogic." + n) == null).Distinct());

            var match = new Match(heroes, GameDataRepo.Repo_ComboInfo, GameDataRepo.Repo_ProjectileStats, GameDataRepo.Repo_TrapInfo);
            match.Init(true, JsonConvert.DeserializeObject<MapInfo>(File.ReadAllText(Path.Combine(resources, "Bundle", "Src", "Map", "map_1.json"))));
            BattleFixture.RecordAll(match, new List<EventArgs>());
            var deck = heroes.Values.Where(h => h.HeroId != 999).ToList();
            var combos = GameDataRepo.Repo_ComboInfo.Values.ToList();
            match.AddPlayer(0, 10000, 100, deck, combos);
            match.AddPlayer(1, 10000, 100, deck, combos);
            match.TimeLimit = 90;
            match.Ready(0);
            match.Ready(1);

            for (int tick = 0; match.Status != MatchStatus.Ended; tick++)
            {
                // The tick % 300 test sits in the loop condition, so spawning happens only every
                // 300 ticks, which is 15.0 of simulated time at 0.05 per tick. The third argument
                // cycles 0, 1, 2 by slot.
                for (int player = 0; player < 2 && tick % 300 == 0; player++)
                {
                    for (int slot = 0; slot < deck.Count; slot++)
                        match.Spawn(player, slot, slot % 3, true, Vector3D.Zero);
                    for (int slot = 0; slot < combos.Count; slot++)
                        match.SpawnCombo(player, slot, slot % 3, Vector3D.Zero, true);
                }
                if (tick % 20 == 0)
                {
                    match.PlayerRegen();
                    match.GetPeriodicalUpdate();
                }
                match.Simulate(0.05f);
            }
        }
    }
}

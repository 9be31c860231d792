/*
 * Checks that an AiController alone can drive the player at index 1 through a whole singleplayer
 * match: it must spawn at least twice, and player 0 must end with a loss.
 */
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.AI;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Enum;
using Xunit;

namespace PrileTia.Tests.Battle
{
    public class AiTests
    {
        [Fact]
        public void AiPlaysPlayerOneUntilTheMatchEnds()
        {
            var f = new BattleFixture(start: false, singleplayer: true, health: 20);
            var spawn = new AINodeInfo
            {
                Enabled = true, ClassName = "AINodeSpawn",
                Data = new Dictionary<string, string> { { "index", "0" }, { "lane", "" }, { "forceSpawn", "false" }, { "avoidEnemyLane", "false" }, { "spawnType", "ON_MOST_ENEMIES" } }
            };
            // The tree is an AISequence that puts an AINodeCheckMana with min 2 and max 10 ahead
            // of the spawn node.
            var tree = new AINodeInfo { Enabled = true, ClassName = "AISequence", Children = { new AINodeInfo { Enabled = true, ClassName = "AINodeCheckMana", Data = { { "min", "2" }, { "max", "10" } } }, spawn } };
            var ai = new AiController(f.Match, tree);
            f.Start();

            int ticks = 0;
            Assert.True(f.Run(60, () => f.Match.Status == MatchStatus.Ended, tick: () =>
            {
                ai.Simulate(0.1f);
                // PlayerRegen runs on every tenth tick, which at 0.1 per Simulate call is once per
                // 1.0 of AI time.
                if (++ticks % 10 == 0) f.Match.PlayerRegen();
            }));

            var spawns = f.Of<BattleHeroSpawnSucceedEventArgs>();
            Assert.True(spawns.Count >= 2);
            Assert.All(spawns, s => Assert.Equal(1, s.PlayerIndex));
            Assert.Equal(BattleResult.Lose, f.Of<BattleEndedEventArgs>().Single(e => e.PlayerIndex == 0).Result);
            Assert.Contains(0, ai.GetOpenLanes(false));
        }
    }
}

/*
 * Loads level-up reward tables from temporary JSON files into the manager returned by GetInstance,
 * then draws a reward for a level. Each test loads before it draws, and the second shows that
 * after a failed load GenerateLevelUpReward returns null.
 */
using System.IO;
using PrileTia.Nornelia.Domain;
using Xunit;

namespace PrileTia.Tests.Domain
{
    public class LevelUpRewardManagerTests
    {
        static string WriteTemp(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void LoadsRewardsAndGeneratesOneForALevel()
        {
            // One band covers levels 0 to 10 with a single reward at probability 100, so drawing
            // for level 5 returns that reward.
            string path = WriteTemp("[{\"MinLevel\":0,\"MaxLevel\":10,\"Rewards\":[{\"Probability\":100,\"Gold\":50,\"Hero\":[3]}]}]");
            var manager = LevelUpRewardManager.GetInstance();

            Assert.True(manager.LoadDataFromJson(path));
            LevelUpRewardItem reward = manager.GenerateLevelUpReward(5);

            Assert.Equal(50, reward.Gold);
            Assert.Equal(new[] { 3 }, reward.Hero);
            // A level outside every range gets an empty reward, not null.
            LevelUpRewardItem none = manager.GenerateLevelUpReward(11);
            Assert.NotNull(none);
            Assert.Equal(0, none.Gold);
            Assert.Null(none.Hero);
        }

        [Fact]
        public void MissingOrUnreadableFileLoadsNothing()
        {
            var manager = LevelUpRewardManager.GetInstance();

            // A path in a folder that does not exist and a file that is not JSON both make the
            // load return false, and neither leaves a table to draw from.
            Assert.False(manager.LoadDataFromJson(Path.Combine(Path.GetTempPath(), "no-such-dir", "levelup.json")));
            Assert.Null(manager.GenerateLevelUpReward(5));
            Assert.False(manager.LoadDataFromJson(WriteTemp("{ not json")));
            Assert.Null(manager.GenerateLevelUpReward(5));
        }
    }
}

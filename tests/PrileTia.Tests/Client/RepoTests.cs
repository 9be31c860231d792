/*
 * Checks the client's repository loaders against the shipped resource folder. One test queries
 * loaded rows through a running player process, one parses the shipped AI XML straight into the
 * static AI repository, and one boots the loader on a temporary folder whose repo config names a
 * file that does not exist. The last two touch static engine and repository state, so the class
 * sits in the shared collection, where xunit runs its tests one at a time with the other
 * in-process tests.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace PrileTia.Tests.Client
{
	/// <summary>The repo loaders on the shipped data. The in-process tests share the engine's static state: one collection.</summary>
	[Collection("Client in-process")]
	public class RepoTests
	{
		static readonly string Shipped = Path.Combine(PlayerProcess.RepoRoot, "002_PrileTia", "Resources");

		[Fact]
		public void LoadedReposShowTheirRows()
		{
			using (PlayerProcess p = new PlayerProcess())
			{
				// DataRepo (hero.json) and GameDataRepo (herostats.json) rows in one answer.
				p.Ask("UIActionShopCommands.GetHeroStatsByID 1", "^UIActionShopCommands.GetHeroStatsByID = .*\"name\":\\[\\{\"value\":\"Heaven Knight\"\\}\\].*\"health\":300,\"manacost\":20,");
				p.Ask("UIActionRepoCommands.GetDataSet repoid=11 id=1", "^UIActionRepoCommands.GetDataSet -> \\{\"id\":\"1\",\"faction\":\"1\",\"name\":\"Demon\",\"sprite\":\"portrait_demon\"\\}$");
				p.Ask("HeroStatsMapRepo.GetCategory 1 300", "^HeroStatsMapRepo.GetCategory = \\{\"root\":\"Medium\"\\}$");
			}
		}

		[Fact]
		public void AiRepoReadsTheShippedXml()
		{
			// Clearing first means index 1 and its behaviour tree list hold only what this load
			// produced, not entries left in the static dictionary.
			AIRepo.AIRepository.Clear();
			AIRepo.Load(13, File.ReadAllText(Path.Combine(Shipped, "DB", "ai.xml")));
			AIBehaviorTreeInfo spawn = AIRepo.AIRepository[1].behaviorTree[0];
			Assert.Equal("spawn", spawn.Name);
			Assert.True(spawn.Enabled);
			Assert.Equal("AISequence", spawn.RootNode.Children[0].ClassName);
			Assert.Equal(new[] { "AINodeWait", "AINodeCheckMana", "AINodeSpawn" }, spawn.RootNode.Children[0].Children.ConvertAll(n => n.ClassName));
			Assert.Equal("2", spawn.RootNode.Children[0].Children[0].Data["min"]);
		}

		[Fact]
		public void MissingRepoFileLeavesTheAppLoading()
		{
			string root = Directory.CreateTempSubdirectory("priletia-resources").FullName;
			Directory.CreateDirectory(Path.Combine(root, "DB"));
			File.Copy(Path.Combine(Shipped, "local.game.config.txt"), Path.Combine(root, "local.game.config.txt"));
			File.Copy(Path.Combine(Shipped, "DB", "page.json"), Path.Combine(root, "DB", "page.json"));
			// Two config entries: 901 reads the copied page file and 902 names a file that was
			// never created, so one repo can fill while the other cannot.
			File.WriteAllText(Path.Combine(root, "repo.config.txt"), "901, DataRepo, Init, DB/page.json;\n902, DataRepo, Init, DB/missing.json;");
			Engine.Reset();
			Resources.RootPath = root;
			GameObject managers = new GameObject("Managers");
			managers.AddComponent<RepoManager>();
			managers.AddComponent<ResourceManager>();
			bool loaded = false;
			AppLoader.AppLoadedEventHandler onLoaded = () => loaded = true;
			AppLoader.AppLoadedEvent += onLoaded;
			try
			{
				new GameObject("Loader").AddComponent<AppLoader_Static>().StartLoad();
				// Sixty frames of 1/30 s each give the loader two simulated seconds to finish.
				for (int i = 0; i < 60; i++)
					Engine.RunFrame(1f / 30f);
			}
			finally
			{
				// Removing the handler and resetting in finally means later tests in the
				// collection start without this handler or engine state, even if a frame throws.
				AppLoader.AppLoadedEvent -= onLoaded;
				Engine.Reset();
			}
			// Repo 901 has rows, repo 902 stays empty, and the loaded event never fired, so one
			// missing file holds the whole app in loading.
			Assert.NotEmpty(DataRepo.Get(901, 1));
			Assert.Empty(DataRepo.GetAll(902));
			Assert.False(loaded);
		}
	}
}

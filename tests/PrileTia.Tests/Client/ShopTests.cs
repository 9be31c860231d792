using System.Collections.Generic;
using System.Text.RegularExpressions;
using GameServer;
using Xunit;

namespace PrileTia.Tests.Client
{
	/// <summary>Decks, heroes, shop, gifts, campaign progress and settings, each from the Player start against the server stand-in.</summary>
	public class ShopTests : IClassFixture<AccountServer>
	{
		const string Done = "-> \\{\"comparebool\":true,\"message\":\"Done\\.\"\\}$", Yes = "= \\{\"comparebool\":true,", No = "= \\{\"comparebool\":false,";
		readonly GameServerStandIn _server;

		public ShopTests(AccountServer fixture) { _server = fixture.Server; }

		PlayerProcess Guest(string name, Dictionary<string, string> settings = null)
		{
			PlayerProcess p = new PlayerProcess(_server, settings);
			Ask(p, "UIActionManager.RegisterAsGuest input=[" + name + "]", Done);
			return p;
		}

		static string Ask(PlayerProcess p, string line, string answer)
		{
			return p.Ask(line, "^" + Regex.Escape(line.Split(' ')[0]) + " " + answer);
		}

		/// <summary>Asks and then waits for the UI event that the refetched data raise (18 player info, 19 history, 20 game info).</summary>
		static void Change(PlayerProcess p, string line, string answer, int updated)
		{
			Ask(p, line, answer);
			p.WaitFor("^event " + updated + "( |$)");
		}

		static void Money(PlayerProcess p, int gold, int gems)
		{
			Ask(p, "GameClientMgr.GetMyPlayerInfo", "= \\{\"root\":\\{\"Gold\":" + gold + ",\"Gem\":" + gems + ",");
		}

		[Fact]
		public void SavesLoadsOverwritesAndRemovesDecks()
		{
			using (PlayerProcess p = Guest("Dora"))
			{
				Ask(p, "UIActionManager.SetSelectedDeck id=1 ; id=2", "= null$");
				Ask(p, "UIActionManager.SaveDeck input=[ab]", "-> \\{\"comparebool\":false,\"message\":\"The deck name needs at least 3 characters\\.\"\\}$");
				foreach (string name in new[] { "one", "two", "three" })
					Change(p, "UIActionManager.SaveDeck input=[" + name + "]", Done, 20);
				Ask(p, "UIActionManager.SaveDeck input=[four]", "-> \\{\"comparebool\":false,\"message\":\"You can save at most 3 decks per faction\\.\"\\}$");
				Ask(p, "UIActionManager.GetSavedDeck", "= \\[\\{\"name\":\"one\",\"factiontype\":0\\},\\{\"name\":\"two\",.*\\{\"name\":\"three\",\"factiontype\":0\\}\\]$");
				Ask(p, "UIActionManager.SetSelectedDeck id=2 ; id=1", "= null$");
				Change(p, "UIActionManager.OverwriteDeck name=one", Done, 20);
				Ask(p, "UIActionManager.LoadDeck name=one", "= \\[\\{\"id\":\"2\",.*\\},\\{\"id\":\"1\",.*\\}\\]$");
				Change(p, "UIActionManager.RemoveDeck name=two", Done, 20);
				Ask(p, "UIActionManager.GetSavedDeck", "= \\[\\{\"name\":\"one\",\"factiontype\":0\\},\\{\"name\":\"three\",\"factiontype\":0\\}\\]$");
				Ask(p, "UIActionManager.RemoveDeck name=two", "-> \\{\"comparebool\":false,");
			}
		}

		[Fact]
		public void ShowsHeroStatsAndUnlocksAHeroByLevel()
		{
			using (PlayerProcess p = Guest("Emil"))
			{
				Ask(p, "UIActionShopCommands.GetHeroStats id=3", "= \\{\"id\":\"3\",.*\"health\":600,\"manacost\":40,\"cooldown\":6\\.0,\"speed\":2\\.5,\"thronedamage\":10\\}$");
				Ask(p, "UIActionShopCommands.UnlockHero id=3 Type=HERO", "-> \\{\"comparebool\":false,\"message\":\"Your level does not allow this\\.\"\\}$");
				Ask(p, "UIActionShopCommands.GetUnlockCondition id=3", "= \\{\"unlockcondition\":\"Reach the required Heaven level to unlock this hero\\.\",\"requirement\":0\\.5,\"currentlvl\":1,\"requiredlvl\":2,\"showcondition\":true\\}$");
				Change(p, "GameClientMgr.CompletePVELevel HEAVEN 1 1", "-> NO_ERROR", 18);
				Ask(p, "UIActionManager.UpdateUnlockProgress", "= null$");
				Ask(p, "UIActionShopCommands.GetUnlockCondition id=3", "= .*\"requirement\":1\\.0,\"currentlvl\":2,\"requiredlvl\":2,");
				Change(p, "UIActionShopCommands.UnlockHero id=3", Done, 20);
				Ask(p, "UIActionManager.IsItemUnlocked id=3 type=1", Yes);
				Ask(p, "UIActionManager.IsItemUnlocked id=6 type=1", No);
				Change(p, "UIActionShopCommands.UnlockNowHero id=6", Done, 20);
				Ask(p, "UIActionManager.IsItemUnlocked id=6 type=1", Yes);
			}
		}

		[Fact]
		public void BuysWithGoldAndGemsFromTheLoginPrices()
		{
			using (PlayerProcess p = Guest("Fred"))
			{
				Ask(p, "UIActionManager.CanBuyItem id=1 type=1", No);
				Ask(p, "UIActionManager.CanBuyItem id=3 type=1", No);
				Change(p, "UIActionShopCommands.UnlockNowHero id=3 Type=HERO", Done, 20);
				// The login's price requests were answered before this one.
				Ask(p, "UIActionShopCommands.GetItemPrice id=3 type=1", "= \\{\"price\":100,\"iscrystal\":true\\}$");
				Ask(p, "UIActionShopCommands.GetItemPrice id=101 type=2", "= \\{\"price\":50,\"iscrystal\":true\\}$");
				Ask(p, "UIActionShopCommands.GetItemPrice id=1 type=3", "= \\{\"price\":20,\"iscrystal\":true\\}$");
				Ask(p, "UIActionManager.CanBuyItem id=3 type=1", Yes);
				Change(p, "UIActionManager.BuyItem id=3 type=1", Done, 18);
				Money(p, 0, 100);
				Ask(p, "UIActionManager.CanBuyItem id=3 type=1", No);
				Ask(p, "UIActionManager.CanBuyItem id=101 type=2", Yes);
				Change(p, "UIActionManager.BuyItem id=101 type=2", Done, 18);
				Change(p, "UIActionManager.SetHeroSkin type=2 heroid=1 id=101", "= \\{\"comparebool\":true\\}$", 20);
				Ask(p, "UIActionManager.GetHeroSelectedSkin id=1", "= \\{\"id\":\"101\",\"heroid\":\"1\",");
				Change(p, "UIActionManager.BuyItem id=1 type=3", Done, 18);
				Money(p, 0, 30);
				Ask(p, "UIActionManager.CanBuyItem id=1 type=3", "= \\{\"comparebool\":false,\"message\":\"You already own Demon\\.\"\\}$");
				Ask(p, "UIActionManager.BuyItem id=201 type=2", "-> \\{\"comparebool\":false,\"message\":\"Not enough gold or gems\\.\"\\}$");
				Ask(p, "GameClientMgr.AddToWishlist IT_SKIN 201", "-> NO_ERROR");
				Ask(p, "GameClientMgr.AddToWishlist IT_SKIN 201", "-> WISHLIST_ITEM_ALREADY_ADDED");
				Ask(p, "GameClientMgr.RemoveFromWishlist IT_SKIN 201", "-> NO_ERROR");
			}
		}

		[Fact]
		public void InAppPurchaseIsUnpaid()
		{
			using (PlayerProcess p = Guest("Gwen", new Dictionary<string, string> { { "PRILETIA_PLATFORM", "Android" } }))
			{
				Ask(p, "UIActionManager.CanBuyItem id=1 type=6", Yes);
				Ask(p, "UIActionManager.BuyItem id=1 type=6", "-> \\{\"comparebool\":false,\"message\":\"Something went wrong\\. Please try again\\.\"\\}$");
				Money(p, 1000, 100);
			}
		}

		[Fact]
		public void ViewsAndReceivesAGift()
		{
			using (PlayerProcess p = Guest("Hedy"))
			{
				string uid = Regex.Match(Ask(p, "UIActionManager.GetPlayerProfileInfo UID=-1", "-> .*\"battletag\""), "#(\\d+)").Groups[1].Value;
				Ask(p, "UIActionShopCommands.ReceiveGift index=0", "-> \\{\"comparebool\":false,\"message\":\"That gift is no longer there\\.\"\\}$");
				using (PlayerProcess sender = Guest("Ines"))
				{
					Ask(sender, "GameClientMgr.GiftItem 1 IT_PORTRAIT 1", "-> INVALID_USERID");
					Ask(sender, "GameClientMgr.GiftItem " + uid + " IT_PORTRAIT 1", "-> NO_ERROR");
				}
				p.WaitFor("^event 20( |$)");
				string from = Regex.Match(Ask(p, "UIActionShopCommands.GetGiftList", "= \\{\"list\":\\[\\{\"giftversion\":1,\"index\":0,\"UID\":\\d+,.*\"type\":3,\"amount\":1,\"from\":\"Friend\"\\}\\]\\}$"), "\"UID\":(\\d+)").Groups[1].Value;
				Ask(p, "UIActionShopCommands.ViewGift index=0 UID=" + from, "-> .*\"comparetype\":3,\"message\":\"\",\"itemname\":\"Demon\",.*\"nickname\":\"Ines\"");
				Ask(p, "UIActionManager.IsItemCollected id=1 type=3", No);
				Change(p, "UIActionShopCommands.ReceiveGift index=0", Done, 20);
				Ask(p, "UIActionManager.IsItemCollected id=1 type=3", Yes);
				Ask(p, "UIActionShopCommands.GetGiftList", "= \\{\"list\":\\[\\]\\}$");
			}
		}

		[Fact]
		public void SavesCampaignAndTutorialProgress()
		{
			using (PlayerProcess p = Guest("Jude"))
			{
				Ask(p, "UIActionManager.SetGameAsLocal", "= null$");
				Ask(p, "UIActionManager.SetSelectedStage id=1", "= \\{\"id\":\"1\",");
				Ask(p, "UIActionManager.CompletedStage", No);
				p.Send("UIActionManager.FireNewStageEvent 77");
				p.WaitFor("^event 77 uid 1$");
				Ask(p, "GameClientMgr.LogPVE VICTORY 1 60", "-> NO_ERROR");
				Change(p, "GameClientMgr.CompletePVELevel HEAVEN 1 1", "-> NO_ERROR", 18);
				Ask(p, "UIActionManager.CompletedStage", Yes);
				p.Send("UIActionManager.FireNewStageEvent 77");
				p.WaitFor("^event 77 uid 2$");
				Ask(p, "UIActionManager.CanChallengeStage id=2", Yes);
				Ask(p, "UIActionManager.GetPlayerHistoryRec false UID=-1", "-> .*\"heavenlevel\":2,\"helllevel\":1\\}$");
				Ask(p, "UIActionTutorialCommands.GetTutorialFlag 2", "= \\{\"root\":false\\}$");
				Ask(p, "UIActionTutorialCommands.SetTutorialFlag 2", "= null$");
				Ask(p, "UIActionTutorialCommands.GetTutorialFlag 2", "= \\{\"root\":true\\}$");
				Ask(p, "UIActionTutorialCommands.ClearTutorialBitFlag", "= null$");
				Ask(p, "UIActionTutorialCommands.SetTutorialBitFlag 5", "= null$");
				Ask(p, "UIActionTutorialCommands.SetTutorialBitFlag 2", "= null$");
				Ask(p, "UIActionTutorialCommands.GetTutorialFlag 1", "= \\{\"root\":false\\}$");
				Ask(p, "GameClientMgr.SaveTutorialProgress 5", "-> NO_ERROR");
			}
		}

		[Fact]
		public void SavesSettingsAndResetsThem()
		{
			string data;
			using (PlayerProcess p = new PlayerProcess())
			{
				Ask(p, "UIActionSettingsCommand.GetLanguageList", "= \\[\\{\"id\":\"0\",\"isocode\":\"en\",\"language\":\"English\"\\}\\]$");
				Ask(p, "UIActionSettingsCommand.ChangeLanguage id=1", "= ");
				Ask(p, "UIActionSettingsCommand.CheckIsSelected_Language id=1", "= \\{\"id\":\"1\",\"comparebool\":true\\}$");
				Ask(p, "UIActionSettingsCommand.SaveSetting saveprefkey=language saveprefvalue=1 saveprefconfig=GAME_LANGUAGE", "= ");
				Ask(p, "UIActionSoundCommand.SetMusicVolumeByData Music=0.5", "= null$");
				Ask(p, "UIActionSettingsCommand.SaveSetting saveprefkey=music saveprefvalue=0.5", "= ");
				Ask(p, "UIActionSettingsCommand.ChangeResolution resolution=1280x720", "= ");
				Ask(p, "UIActionSettingsCommand.SetFullscreen fullscreen=True", "= ");
				Ask(p, "UIActionSettingsCommand.ApplySettings", "= ");
				data = p.DataPath;
			}
			using (PlayerProcess p = new PlayerProcess(null, null, data))
			{
				Ask(p, "UISetFlag.CheckFlag 12", "= \\{\"root\":true\\}$");
				Ask(p, "UIActionSettingsCommand.GetPlayerPref \"SavePrefKey=Screenmanager Resolution Width\" GetAsInt=True ValIsInt=True", "= \\{\"result\":1280\\}$");
				Ask(p, "UIActionSettingsCommand.GetPlayerPref SavePrefKey=language GetAsInt=False", "= \\{\"result\":1\\}$");
				Ask(p, "UIActionSettingsCommand.GetPlayerPref SavePrefKey=music ValIsInt=False", "= \\{\"result\":\"0\\.5\"\\}$");
				Ask(p, "UIActionSettingsCommand.ClearAllPlayerPref", "= ");
				Ask(p, "UIActionSettingsCommand.RevertToFactorySettings", "= ");
				Ask(p, "UISetFlag.CheckFlag 12", "= \\{\"root\":false\\}$");
				Ask(p, "UIActionSettingsCommand.GetPlayerPref SavePrefKey=music", "= \\{\"result\":\"\"\\}$");
			}
		}
	}
}

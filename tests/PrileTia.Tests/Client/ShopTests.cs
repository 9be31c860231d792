/*
 * Runs a player process as a fresh guest against the account server fixture, covering deck saving,
 * hero unlocks, shop purchases, gifts, level-up rewards, campaign and tutorial progress, and
 * settings that persist across processes. Each command goes out as a text line and its answer is
 * matched against a regular expression. Change also waits for the UI event that signals the
 * refetched data arrived, so later checks see the updated state. Every test except the settings
 * one registers its own guest, and the gift test registers a second guest as the sender.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GameServer;
using Xunit;

namespace PrileTia.Tests.Client
{
	/// <summary>Decks, heroes, shop, gifts, campaign progress and settings, each from the Player start against the server stand-in.</summary>
	public class ShopTests : IClassFixture<AccountServer>
	{
		/// <summary>
		/// Shared regex tails: Done matches a successful action answer up to end of line, while Yes
		/// and No match only the opening of a boolean query answer, so more fields may follow.
		/// </summary>
		const string Done = "-> \\{\"comparebool\":true,\"message\":\"Done\\.\"\\}$", Yes = "= \\{\"comparebool\":true,", No = "= \\{\"comparebool\":false,";
		readonly GameServerStandIn _server;

		public ShopTests(AccountServer fixture) { _server = fixture.Server; }

		/// <summary>
		/// Optional settings go to the player process; the in-app purchase test uses them to pick
		/// the platform.
		/// </summary>
		PlayerProcess Guest(string name, Dictionary<string, string> settings = null)
		{
			PlayerProcess p = new PlayerProcess(_server, settings);
			p.RegisterGuest(name, false);
			return p;
		}

		/// <summary>Asks and then waits for the UI event that the refetched data raise (18 player info, 19 history, 20 game info).</summary>
		static void Change(PlayerProcess p, string line, string answer, int updated)
		{
			p.Expect(line, answer);
			// The wait starts only after Expect has matched the answer, and the pattern needs a
			// space or end of line after the number, so for 20 it accepts "event 20" or "event 20
			// uid 1" but not "event 201".
			p.WaitFor("^event " + updated + "( |$)");
		}

		static void Money(PlayerProcess p, int gold, int gems)
		{
			// Matches only the start of the player info JSON, so Gold and Gem must be its first
			// two fields, in that order.
			p.Expect("GameClientMgr.GetMyPlayerInfo", "= \\{\"root\":\\{\"Gold\":" + gold + ",\"Gem\":" + gems + ",");
		}

		[Fact]
		public void SavesLoadsOverwritesAndRemovesDecks()
		{
			using (PlayerProcess p = Guest("Dora"))
			{
				p.Expect("UIActionManager.SetSelectedDeck id=1 ; id=2", "= null$");
				// A two-letter name is refused before anything is saved, so no update event is
				// awaited.
				p.Expect("UIActionManager.SaveDeck input=[ab]", "-> \\{\"comparebool\":false,\"message\":\"The deck name needs at least 3 characters\\.\"\\}$");
				foreach (string name in new[] { "one", "two", "three" })
					Change(p, "UIActionManager.SaveDeck input=[" + name + "]", Done, 20);
				p.Expect("UIActionManager.SaveDeck input=[four]", "-> \\{\"comparebool\":false,\"message\":\"You can save at most 3 decks per faction\\.\"\\}$");
				p.Expect("UIActionManager.GetSavedDeck", "= \\[\\{\"name\":\"one\",\"factiontype\":0\\},\\{\"name\":\"two\",.*\\{\"name\":\"three\",\"factiontype\":0\\}\\]$");
				// Reversing the selection before overwriting is what makes LoadDeck list card 2
				// before card 1, showing that the overwrite replaced the stored order.
				p.Expect("UIActionManager.SetSelectedDeck id=2 ; id=1", "= null$");
				Change(p, "UIActionManager.OverwriteDeck name=one", Done, 20);
				p.Expect("UIActionManager.LoadDeck name=one", "= \\[\\{\"id\":\"2\",.*\\},\\{\"id\":\"1\",.*\\}\\]$");
				Change(p, "UIActionManager.RemoveDeck name=two", Done, 20);
				p.Expect("UIActionManager.GetSavedDeck", "= \\[\\{\"name\":\"one\",\"factiontype\":0\\},\\{\"name\":\"three\",\"factiontype\":0\\}\\]$");
				// Removing the same name a second time fails because the deck is already gone.
				p.Expect("UIActionManager.RemoveDeck name=two", "-> \\{\"comparebool\":false,");
			}
		}

		[Fact]
		public void ShowsHeroStatsAndUnlocksAHeroByLevel()
		{
			using (PlayerProcess p = Guest("Emil"))
			{
				p.Expect("UIActionShopCommands.GetHeroStats id=3", "= \\{\"id\":\"3\",.*\"health\":600,\"manacost\":40,\"cooldown\":6\\.0,\"speed\":2\\.5,\"thronedamage\":10\\}$");
				// A new guest is at level 1 and hero 3 needs level 2, so the unlock is refused.
				p.Expect("UIActionShopCommands.UnlockHero id=3 Type=HERO", "-> \\{\"comparebool\":false,\"message\":\"Your level does not allow this\\.\"\\}$");
				p.Expect("UIActionShopCommands.GetUnlockCondition id=3", "= \\{\"unlockcondition\":\"Reach the required Heaven level to unlock this hero\\.\",\"requirement\":0\\.5,\"currentlvl\":1,\"requiredlvl\":2,\"showcondition\":true\\}$");
				// Completing the first Heaven stage raises the level to 2, so the requirement
				// ratio read next goes from 0.5 (1 of 2) to 1.0 (2 of 2).
				Change(p, "GameClientMgr.CompletePVELevel HEAVEN 1 1", "-> NO_ERROR", 18);
				p.Expect("UIActionManager.UpdateUnlockProgress", "= null$");
				p.Expect("UIActionShopCommands.GetUnlockCondition id=3", "= .*\"requirement\":1\\.0,\"currentlvl\":2,\"requiredlvl\":2,");
				Change(p, "UIActionShopCommands.UnlockHero id=3", Done, 20);
				p.Expect("UIActionManager.IsItemUnlocked id=3 type=1", Yes);
				p.Expect("UIActionManager.IsItemUnlocked id=6 type=1", No);
				// Hero 6 is unlocked by paying with UnlockNowHero rather than by level, and the
				// check after it expects the hero to be unlocked.
				Change(p, "UIActionShopCommands.UnlockNowHero id=6", Done, 20);
				p.Expect("UIActionManager.IsItemUnlocked id=6 type=1", Yes);
			}
		}

		[Fact]
		public void BuysAtTheLoginPrices()
		{
			using (PlayerProcess p = Guest("Fred"))
			{
				p.Expect("UIActionManager.CanBuyItem id=1 type=1", No);
				p.Expect("UIActionManager.CanBuyItem id=3 type=1", No);
				p.Expect("UIActionManager.CanBuyItem id=101 type=2", Yes);
				// Gems start at 100, as the in-app purchase test also shows: skin 101 costs 50 and
				// leaves 50, then portrait 1 costs 20 and leaves 30, while gold stays at 1000.
				Change(p, "UIActionManager.BuyItem id=101 type=2", Done, 18);
				Money(p, 1000, 50);
				// The login's price requests were answered before the purchase.
				p.Expect("UIActionShopCommands.GetItemPrice id=3 type=1", "= \\{\"price\":100,\"iscrystal\":true\\}$");
				p.Expect("UIActionShopCommands.GetItemPrice id=101 type=2", "= \\{\"price\":50,\"iscrystal\":true\\}$");
				p.Expect("UIActionShopCommands.GetItemPrice id=1 type=3", "= \\{\"price\":20,\"iscrystal\":true\\}$");
				// Equipping the bought skin is awaited on event 20, the game info refresh, before
				// the selected skin is read back.
				Change(p, "UIActionManager.SetHeroSkin type=2 heroid=1 id=101", "= \\{\"comparebool\":true\\}$", 20);
				p.Expect("UIActionManager.GetHeroSelectedSkin id=1", "= \\{\"id\":\"101\",\"heroid\":\"1\",");
				Change(p, "UIActionManager.BuyItem id=1 type=3", Done, 18);
				Money(p, 1000, 30);
				p.Expect("UIActionManager.CanBuyItem id=1 type=3", "= \\{\"comparebool\":false,\"message\":\"You already own Demon\\.\"\\}$");
				// With 30 gems left, skin 201 and the instant unlock of hero 3, priced at 100
				// above, both fail for lack of funds.
				p.Expect("UIActionManager.BuyItem id=201 type=2", "-> \\{\"comparebool\":false,\"message\":\"Not enough gold or gems\\.\"\\}$");
				p.Expect("UIActionShopCommands.UnlockNowHero id=3 Type=HERO", "-> \\{\"comparebool\":false,\"message\":\"Not enough gold or gems\\.\"\\}$");
				p.Expect("GameClientMgr.AddToWishlist IT_SKIN 201", "-> NO_ERROR");
				// A second add of the same wishlist item is reported as already added rather than
				// silently accepted.
				p.Expect("GameClientMgr.AddToWishlist IT_SKIN 201", "-> WISHLIST_ITEM_ALREADY_ADDED");
				p.Expect("GameClientMgr.RemoveFromWishlist IT_SKIN 201", "-> NO_ERROR");
			}
		}

		[Fact]
		public void InAppPurchaseIsUnpaid()
		{
			// The Android platform setting makes item type 6 purchasable, but the purchase fails,
			// and the money check still shows 100 gems, so nothing was charged.
			using (PlayerProcess p = Guest("Gwen", new Dictionary<string, string> { { "PRILETIA_PLATFORM", "Android" } }))
			{
				p.Expect("UIActionManager.CanBuyItem id=1 type=6", Yes);
				p.Expect("UIActionManager.BuyItem id=1 type=6", "-> \\{\"comparebool\":false,\"message\":\"Something went wrong\\. Please try again\\.\"\\}$");
				Money(p, 1000, 100);
			}
		}

		[Fact]
		public void ViewsAndReceivesAGift()
		{
			using (PlayerProcess p = Guest("Hedy"))
			{
				// Takes the digits after '#' in the battletag from the profile answer and uses
				// them as the receiver's id for GiftItem.
				string uid = Regex.Match(p.Expect("UIActionManager.GetPlayerProfileInfo UID=-1", "-> .*\"battletag\""), "#(\\d+)").Groups[1].Value;
				// The gift list is still empty here, so receiving index 0 fails.
				p.Expect("UIActionShopCommands.ReceiveGift index=0", "-> \\{\"comparebool\":false,\"message\":\"That gift is no longer there\\.\"\\}$");
				using (PlayerProcess sender = Guest("Ines"))
				{
					sender.Expect("GameClientMgr.GiftItem 1 IT_PORTRAIT 1", "-> INVALID_USERID");
					sender.Expect("GameClientMgr.GiftItem " + uid + " IT_PORTRAIT 1", "-> NO_ERROR");
				}
				// The receiver waits for event 20 before reading its gift list, so the portrait
				// sent above is already listed.
				p.WaitFor("^event 20( |$)");
				// The UID captured from the gift entry, not the battletag, identifies the sender
				// for ViewGift.
				string from = Regex.Match(p.Expect("UIActionShopCommands.GetGiftList", "= \\{\"list\":\\[\\{\"giftversion\":1,\"index\":0,\"UID\":\\d+,.*\"type\":3,\"amount\":1,\"from\":\"Friend\"\\}\\]\\}$"), "\"UID\":(\\d+)").Groups[1].Value;
				p.Expect("UIActionShopCommands.ViewGift index=0 UID=" + from, "-> .*\"comparetype\":3,\"message\":\"\",\"itemname\":\"Demon\",.*\"nickname\":\"Ines\"");
				p.Expect("UIActionManager.IsItemCollected id=1 type=3", No);
				Change(p, "UIActionShopCommands.ReceiveGift index=0", Done, 20);
				p.Expect("UIActionManager.IsItemCollected id=1 type=3", Yes);
				p.Expect("UIActionShopCommands.GetGiftList", "= \\{\"list\":\\[\\]\\}$");
			}
		}

		[Fact]
		public void GivesALevelUpRewardAsAGift()
		{
			using (PlayerProcess p = Guest("Kurt"))
			{
				Change(p, "GameClientMgr.CompletePVELevel HEAVEN 1 1", "-> NO_ERROR", 20);
				// Completing a stage levels the guest up and yields a version 2 gift whose reward
				// takes one of two forms, 200 of item type 5 or 10 of item type 4; its gift id is
				// captured for the calls below.
				string id = Regex.Match(p.Expect("UIActionShopCommands.GetGiftList", "= \\{\"list\":\\[\\{.*\"giftversion\":2,\"giftid\":\\d+,\"senderid\":-111,.*\"giftdata\":\\[\\{\"itemtype\":(5,\"amount\":200|4,\"amount\":10)\\}\\]\\}\\]\\}$"), "\"giftid\":(\\d+)").Groups[1].Value;
				p.Expect("UIActionShopCommands.ViewGift giftversion=2I index=0I UID=0I giftid=" + id + "I senderid=-111L", "-> \\{\"giftid\":" + id + ",.*\"itemname\":\"Level Up Reward\",\"itemsprite\":\"item_level_up_reward\",\"itemRepoId\":2,");
				Change(p, "UIActionShopCommands.ReceiveGift giftid=" + id, Done, 18);
				// The regex accepts either total because the reward captured above can take either
				// of two forms.
				p.Expect("GameClientMgr.GetMyPlayerInfo", "= \\{\"root\":\\{\"Gold\":(1300,\"Gem\":100|1100,\"Gem\":110),");
				p.Expect("UIActionShopCommands.GetGiftList", "= \\{\"list\":\\[\\]\\}$");
			}
		}

		[Fact]
		public void SavesCampaignAndTutorialProgress()
		{
			using (PlayerProcess p = Guest("Jude"))
			{
				p.Expect("UIActionManager.SetGameAsLocal", "= null$");
				p.Expect("UIActionManager.SetSelectedStage id=1", "= \\{\"id\":\"1\",");
				p.Expect("UIActionManager.CompletedStage", No);
				// The echoed event carries uid 1 before the stage is completed and uid 2 after it.
				p.Send("UIActionManager.FireNewStageEvent 77");
				p.WaitFor("^event 77 uid 1$");
				p.Expect("GameClientMgr.LogPVE VICTORY 1 60", "-> NO_ERROR");
				Change(p, "GameClientMgr.CompletePVELevel HEAVEN 1 1", "-> NO_ERROR", 18);
				p.Expect("UIActionManager.CompletedStage", Yes);
				p.Send("UIActionManager.FireNewStageEvent 77");
				p.WaitFor("^event 77 uid 2$");
				p.Expect("UIActionManager.CanChallengeStage id=2", Yes);
				// After the completion the history shows heavenlevel 2 while helllevel stays 1.
				p.Expect("UIActionManager.GetPlayerHistoryRec false UID=-1", "-> .*\"heavenlevel\":2,\"helllevel\":1\\}$");
				p.Expect("UIActionTutorialCommands.GetTutorialFlag 2", "= \\{\"root\":false\\}$");
				p.Expect("UIActionTutorialCommands.SetTutorialFlag 2", "= null$");
				p.Expect("UIActionTutorialCommands.GetTutorialFlag 2", "= \\{\"root\":true\\}$");
				p.Expect("UIActionTutorialCommands.ClearTutorialBitFlag", "= null$");
				// The bit flags are cleared and then bits 5 and 2 are set, after which tutorial
				// flag 1 still reads false.
				p.Expect("UIActionTutorialCommands.SetTutorialBitFlag 5", "= null$");
				p.Expect("UIActionTutorialCommands.SetTutorialBitFlag 2", "= null$");
				p.Expect("UIActionTutorialCommands.GetTutorialFlag 1", "= \\{\"root\":false\\}$");
				p.Expect("GameClientMgr.SaveTutorialProgress 5", "-> NO_ERROR");
			}
		}

		[Fact]
		public void SavesSettingsAndResetsThem()
		{
			string data;
			using (PlayerProcess p = new PlayerProcess())
			{
				p.Expect("UIActionSettingsCommand.GetLanguageList", "= \\[\\{\"id\":\"0\",\"isocode\":\"en\",\"language\":\"English\"\\}\\]$");
				p.Expect("UIActionSettingsCommand.ChangeLanguage id=1", "= ");
				p.Expect("UIActionSettingsCommand.CheckIsSelected_Language id=1", "= \\{\"id\":\"1\",\"comparebool\":true\\}$");
				p.Expect("UIActionSettingsCommand.SaveSetting saveprefkey=language saveprefvalue=1 saveprefconfig=GAME_LANGUAGE", "= ");
				p.Expect("UIActionSoundCommand.SetMusicVolumeByData Music=0.5", "= null$");
				p.Expect("UIActionSettingsCommand.SaveSetting saveprefkey=music saveprefvalue=0.5", "= ");
				p.Expect("UIActionSettingsCommand.ChangeResolution resolution=1280x720", "= ");
				p.Expect("UIActionSettingsCommand.SetFullscreen fullscreen=True", "= ");
				p.Expect("UIActionSettingsCommand.ApplySettings", "= ");
				data = p.DataPath;
			}
			// The second process starts from the first one's data folder with no server, so these
			// reads can only succeed if the settings were written to disk.
			using (PlayerProcess p = new PlayerProcess(null, null, data))
			{
				p.Expect("UISetFlag.CheckFlag 12", "= \\{\"root\":true\\}$");
				// The width is read as an int, language comes back as a number even with GetAsInt
				// off, and music comes back as the string "0.5".
				p.Expect("UIActionSettingsCommand.GetPlayerPref \"SavePrefKey=Screenmanager Resolution Width\" GetAsInt=True ValIsInt=True", "= \\{\"result\":1280\\}$");
				p.Expect("UIActionSettingsCommand.GetPlayerPref SavePrefKey=language GetAsInt=False", "= \\{\"result\":1\\}$");
				p.Expect("UIActionSettingsCommand.GetPlayerPref SavePrefKey=music ValIsInt=False", "= \\{\"result\":\"0\\.5\"\\}$");
				// Clearing prefs and reverting resets flag 12 to false and turns the saved music
				// value into an empty string.
				p.Expect("UIActionSettingsCommand.ClearAllPlayerPref", "= ");
				p.Expect("UIActionSettingsCommand.RevertToFactorySettings", "= ");
				p.Expect("UISetFlag.CheckFlag 12", "= \\{\"root\":false\\}$");
				p.Expect("UIActionSettingsCommand.GetPlayerPref SavePrefKey=music", "= \\{\"result\":\"\"\\}$");
			}
		}
	}
}

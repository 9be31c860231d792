// Stand-in for the game's servers: Photon lobby handlers for the login chain, own and other players' data, profile, decks, progress, shop, gifts and rewards.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;

namespace GameServer
{
	internal partial class PhotonServer
	{
		const int HeroGold = 1000, HeroGem = 100, SkinGold = 500, SkinGem = 50, PortraitGold = 200, PortraitGem = 20;
		readonly Dictionary<long, int> _donations = new Dictionary<long, int>();
		readonly DonationReward _donation = new DonationReward { Id = 1, Status = DonationRewardStatus.Donating, Currency = PrileTia.Nornelia.CurrencyType.Gem, RewardType = RewardType.PvPx2Gold, ExpectedAmount = 1000, Duration = 24 };
		readonly Random _random = new Random();
		readonly Dictionary<Peer, Chest> _chests = new Dictionary<Peer, Chest>();
		int _nextGiftId = 1;

		/// <summary>UId -1 or 0 means the caller.</summary>
		Account Target(Call c, long uid) { return uid <= 0 ? c.Me : Server.ById(uid); }

		void RegisterAccountHandlers()
		{
			On<RegisterRequest, RegisterResponse>(ClientRequestCode.RegisterRequest, (c, q, r) => { c.Peer.UId = c.Me.UId; return ServerResult.SUCCESS; });
			On<GameInfoRequest, GameInfoResponse>(ClientRequestCode.GetGameInfoRequest, (c, q, r) => { Account a = Target(c, q.UId); if (a == null) return ServerResult.INVALID_USERID; r.GameInfo = a.Game; return ServerResult.SUCCESS; });
			On<PlayerInfoRequest, PlayerInfoResponse>(ClientRequestCode.GetPlayerInfoRequest, (c, q, r) => { Account a = Target(c, q.UId); if (a == null) return ServerResult.INVALID_USERID; r.PlayerInfo = a.Player; return ServerResult.SUCCESS; });
			On<ProfileInfoRequest, ProfileInfoResponse>(ClientRequestCode.GetProfileInfoRequest, (c, q, r) => { Account a = Target(c, q.UId); if (a == null) return ServerResult.INVALID_USERID; r.ProfileInfo = a.Profile; return ServerResult.SUCCESS; });
			On<HistoryRecordRequest, HistoryRecordResponse>(ClientRequestCode.GetHistoryRecordRequest, (c, q, r) => { Account a = Target(c, q.UId); if (a == null) return ServerResult.INVALID_USERID; r.HistoryRecord = a.History; return ServerResult.SUCCESS; });

			On<ChangeNickNameRequest, ChangeNickNameResponse>(ClientRequestCode.ChangeNickNameRequest, (c, q, r) =>
			{
				if (string.IsNullOrWhiteSpace(q.NickName)) return ServerResult.INVAILD_NICKNAME;
				c.Me.Rename(q.NickName);
				c.Invalidate(c.Me, UpdateDataType.PROFILEINFO);
				return ServerResult.SUCCESS;
			});
			On<ChangeAvatarRequest, ChangeAvatarResponse>(ClientRequestCode.ChangeAvatarRequest, (c, q, r) => { c.Me.Profile.AvatarId = q.AvatarId; c.Invalidate(c.Me, UpdateDataType.PROFILEINFO); return ServerResult.SUCCESS; });
			On<ChangeUserPortraitRequest, ChangeUserPortraitResponse>(ClientRequestCode.ChangeUserPortraitRequest, (c, q, r) =>
			{
				if (!Valid(ItemType.PORTRAIT, q.PortraitID) || !Has(c.Me, ItemType.PORTRAIT, q.PortraitID)) return ServerResult.ITEM_NOT_PURCHASED;
				c.Me.Profile.Portrait = q.PortraitID;
				c.Invalidate(c.Me, UpdateDataType.PROFILEINFO);
				return ServerResult.SUCCESS;
			});
			On<ChangeLanguageRequest, ChangeLanguageResponse>(ClientRequestCode.ChangeLanguageRequest, (c, q, r) => { c.Me.Profile.Language = q.Language ?? string.Empty; c.Invalidate(c.Me, UpdateDataType.PROFILEINFO); return ServerResult.SUCCESS; });
			On<ChangeHeroSkinRequest, ChangeHeroSkinResponse>(ClientRequestCode.ChangeHeroSkinRequest, (c, q, r) =>
			{
				HeroSkins skins;
				string id = q.HeroID.ToString();
				if (!c.Me.Game.HeavenHeroesPurchased.TryGetValue(id, out skins) && !c.Me.Game.HellHeroesPurchased.TryGetValue(id, out skins)) return ServerResult.INVALID_HERO_NOT_UNLOCKED;
				if (q.SkinID != 0 && !c.Me.Game.HeroSkinCollected.Contains(q.SkinID)) return ServerResult.ITEM_NOT_PURCHASED;
				skins.CurrentSkin = q.SkinID;
				c.Invalidate(c.Me, UpdateDataType.GAMEINFO);
				return ServerResult.SUCCESS;
			});
			On<RemoveHeroesDeckRequest, RemoveHeroesDeckResponse>(ClientRequestCode.RemoveHeroesDeckRequest, (c, q, r) =>
			{
				if (q.DeckName == null || !c.Me.Game.HeroesDeck.Remove(q.DeckName)) return ServerResult.HEROES_DECK_IS_EMPTY;
				c.Invalidate(c.Me, UpdateDataType.GAMEINFO);
				return ServerResult.SUCCESS;
			});
			On<OverwriteHeroesDeckRequest, OverwriteHeroesDeckResponse>(ClientRequestCode.OverwriteHeroesDeckRequest, (c, q, r) =>
			{
				if (q.DeckName == null || q.Deck == null) return ServerResult.HEROES_DECK_IS_EMPTY;
				c.Me.Game.HeroesDeck[q.DeckName] = q.Deck;
				c.Invalidate(c.Me, UpdateDataType.GAMEINFO);
				return ServerResult.SUCCESS;
			});
			On<SaveCompletedPVELevelRequest, SaveCompletedPVELevelResponse>(ClientRequestCode.SaveCompletedPVELevelRequest, (c, q, r) =>
			{
				// A loss or quit comes with no star: nothing is completed or paid.
				if (q.StarRating <= 0) return ServerResult.SUCCESS;
				Dictionary<string, int> stages = q.Faction == Faction.HELL ? c.Me.History.CompletedHellStage : c.Me.History.CompletedHeavenStage;
				string id = q.StageId.ToString();
				int stars;
				bool replay = stages.TryGetValue(id, out stars);
				stages[id] = Math.Max(stars, q.StarRating);
				JObject level;
				if (Server.Catalog.Levels.TryGetValue(q.StageId, out level))
				{
					c.Me.Player.Gold += (int?)level[replay ? "replaygold" : "gold"] ?? 0;
					AddExp(c, c.Me, q.Faction, (int?)level[replay ? "replayexp" : "exp"] ?? 0);
				}
				c.Invalidate(c.Me, UpdateDataType.HISTORYRECORDINFO, UpdateDataType.PLAYERINFO);
				return ServerResult.SUCCESS;
			});
			On<LogPVERequest, LogPVEResponse>(ClientRequestCode.LogPVERequest, (c, q, r) => ServerResult.SUCCESS);
			On<CustomActionRequest, CustomActionResponse>(ClientRequestCode.CustomActionRequest, (c, q, r) => ServerResult.SUCCESS);
			On<CompleteTutorialRequest, CompleteTutorialResponse>(ClientRequestCode.CompleteTutorialRequest, (c, q, r) => { c.Me.Tutorial = Math.Max(c.Me.Tutorial, q.CompletedTutorial); return ServerResult.SUCCESS; });
			On<UnlockHeroConditionRequest, UnlockHeroConditionResponse>(ClientRequestCode.GetUnlockHeroConditionRequest, (c, q, r) => CanUnlock(c.Me, q.HeroId) ? ServerResult.SUCCESS : ServerResult.LEVEL_NOT_ALLOWED);
			On<UnlockHeroRequest, UnlockHeroResponse>(ClientRequestCode.UnlockHeroRequest, (c, q, r) =>
			{
				Faction f;
				if (!Server.Catalog.HeroFaction.TryGetValue(q.HeroId, out f)) return ServerResult.INVALID_ITEMID;
				if (c.Me.Game.Owns(q.HeroId)) return ServerResult.ITEM_ALREADY_ADDED;
				if (!q.isForce && !CanUnlock(c.Me, q.HeroId)) return ServerResult.LEVEL_NOT_ALLOWED;
				if (q.isForce && !Pay(c.Me, 0, HeroPrice(q.HeroId).BuyNowGem)) return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
				c.Me.Game.UnlockedOf(f).Add(q.HeroId);
				Server.Announce(new JObject { ["id"] = "HERO_UNLOCK", ["params"] = new JObject { ["nickname"] = c.Me.Profile.Nickname, ["heroId"] = q.HeroId } }.ToString(Newtonsoft.Json.Formatting.None));
				c.Invalidate(c.Me, UpdateDataType.GAMEINFO, UpdateDataType.PLAYERINFO);
				return ServerResult.SUCCESS;
			});
		}

		bool CanUnlock(Account a, int heroId)
		{
			HeroUnlockConditions cond, progress = new HeroUnlockConditions();
			return !Server.Catalog.UnlockConditions.TryGetValue(heroId, out cond)
				|| HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo(cond, ref progress, a.History, a.Game) && HeroUnlockConditions.HasFulfill_ReqHeroInfo(cond, ref progress, a.Game);
		}

		/// <summary>
		/// Adds faction exp; the level follows the client's curve (GameManager.levelformula: 4x^2 + 36x per level). Each level gained
		/// brings a gift with the reward that 001's LevelUpRewardManager draws for it.
		/// </summary>
		internal void AddExp(Call c, Account a, Faction f, long exp)
		{
			HistoryRecord h = a.History;
			long total = (f == Faction.HELL ? h.HellExp : h.HeavenExp) + exp;
			int level = 1, before = f == Faction.HELL ? h.HellLevel : h.HeavenLevel;
			for (long need = 0; ; level++)
			{
				long step = 4L * level * level + 36L * level;
				if (level >= 20) step = (long)((1 + Math.Floor(level / 10.0) * 0.05) * step);
				need += (long)(Math.Ceiling(step / 10.0) * 10);
				if (total < need) break;
			}
			if (f == Faction.HELL) { h.HellExp = total; h.HellLevel = level; }
			else { h.HeavenExp = total; h.HeavenLevel = level; }
			int gifts = a.Game.Gifts.Count;
			for (int l = before + 1; l <= level; l++)
			{
				LevelUpRewardItem reward = LevelUpRewardManager.GetInstance().GenerateLevelUpReward(l);
				if (reward == null) continue;
				a.Game.Gifts.Add(new Gift { Id = _nextGiftId++, SenderId = SenderIdConst.LevelUpReward, Message = string.Empty, StartDate = DateTime.UtcNow, Enabled = true,
					Data = new GiftData { Gold = reward.Gold, Gem = reward.Gem, Hero = reward.Hero, Skin = reward.Skin, Portrait = reward.Portrait, Frame = reward.Frame } });
			}
			if (a.Game.Gifts.Count > gifts) c.Invalidate(a, UpdateDataType.GAMEINFO);
		}

		/// <summary>Takes the given gold and gems, or nothing when either is short.</summary>
		static bool Pay(Account a, int gold, int gem)
		{
			if (a.Player.Gold < gold || a.Player.Gem < gem) return false;
			a.Player.Gold -= gold;
			a.Player.Gem -= gem;
			return true;
		}

		/// <summary>A hero's price as the shop hands it out at login (GetLatestPriceHero).</summary>
		static HeroPriceInfo HeroPrice(int id)
		{
			return new HeroPriceInfo { HeroId = id, Gold = HeroGold, Gem = HeroGem, BuyNowGem = HeroGem, GiftGem = HeroGem, UnitAvailable = -1 };
		}

		/// <summary>An item's price as the shop hands it out at login (GetLatestPriceItem; a hero's from HeroPrice), which purchases and gifts charge.</summary>
		static ItemPriceInfo Price(ItemType t, int id)
		{
			if (t == ItemType.HERO)
			{
				HeroPriceInfo h = HeroPrice(id);
				return new ItemPriceInfo { ItemId = id, Gold = h.Gold, Gem = h.Gem, GiftGem = h.GiftGem, UnitAvailable = h.UnitAvailable };
			}
			return t == ItemType.SKIN
				? new ItemPriceInfo { ItemId = id, Gold = SkinGold, Gem = SkinGem, GiftGem = SkinGem, UnitAvailable = -1 }
				: new ItemPriceInfo { ItemId = id, Gold = PortraitGold, Gem = PortraitGem, GiftGem = PortraitGem, UnitAvailable = -1 };
		}

		bool Has(Account a, ItemType t, int id)
		{
			switch (t)
			{
				case ItemType.HERO: return a.Game.HeroesOf(Server.Catalog.HeroFaction[id]).ContainsKey(id.ToString());
				case ItemType.SKIN: return a.Game.HeroSkinCollected.Contains(id);
				case ItemType.PORTRAIT: return a.Game.PortraitsCollected.Contains(id);
				default: return false;
			}
		}

		bool Valid(ItemType t, int id)
		{
			switch (t)
			{
				case ItemType.HERO: return Server.Catalog.HeroFaction.ContainsKey(id);
				case ItemType.SKIN: return Server.Catalog.SkinHero.ContainsKey(id);
				case ItemType.PORTRAIT: return Server.Catalog.Portraits.Contains(id);
				default: return t == ItemType.GOLD || t == ItemType.GEM;
			}
		}

		void Grant(Account a, ItemType t, int id, int quantity)
		{
			switch (t)
			{
				case ItemType.HERO: a.Game.HeroesOf(Server.Catalog.HeroFaction[id])[id.ToString()] = new HeroSkins(); break;
				case ItemType.SKIN: a.Game.HeroSkinCollected.Add(id); break;
				case ItemType.PORTRAIT: a.Game.PortraitsCollected.Add(id); break;
				case ItemType.GOLD: a.Player.Gold += quantity; break;
				case ItemType.GEM: a.Player.Gem += quantity; break;
			}
		}

		/// <summary>A purchase costs the price the client shows (UIActionShopCommands.GetItemPrice): the gem price where it is above 0, else the gold price.</summary>
		ServerResult Buy(Call c, ItemType t, int id)
		{
			if (!Valid(t, id)) return ServerResult.INVALID_ITEMID;
			if (Has(c.Me, t, id)) return ServerResult.ITEM_ALREADY_PURCHASED;
			ItemPriceInfo price = Price(t, id);
			if (!Pay(c.Me, price.Gem > 0 ? 0 : price.Gold, price.Gem)) return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
			Grant(c.Me, t, id, 1);
			c.Me.Wishlist.Remove(t + ":" + id);
			c.Invalidate(c.Me, UpdateDataType.GAMEINFO, UpdateDataType.PLAYERINFO);
			return ServerResult.SUCCESS;
		}

		/// <summary>
		/// The chest of a player's game connection after a match in a room with one ended (Ended): the first ask draws and pays it; a second
		/// spin (SpinBattleReward) is refused, and the accept (AddBattleReward, after which the client leaves the game server) hands the
		/// same chest back and closes it.
		/// </summary>
		ServerResult Reward(Call c, bool accept, out Chest chest)
		{
			if (!_chests.TryGetValue(c.Peer, out chest) || chest != null && !accept) return ServerResult.MATCH_NOT_FOUND;
			if (chest == null)
			{
				_chests[c.Peer] = chest = new Chest { rewardItemType = _random.Next(2) == 0 ? BattleRewardType.Gold : BattleRewardType.Gem };
				chest.rewardAmount = chest.rewardItemType == BattleRewardType.Gold ? 100 : 5;
				Grant(c.Me, chest.rewardItemType == BattleRewardType.Gold ? ItemType.GOLD : ItemType.GEM, 0, chest.rewardAmount);
				c.Invalidate(c.Me, UpdateDataType.PLAYERINFO);
			}
			if (accept) _chests.Remove(c.Peer);
			return ServerResult.SUCCESS;
		}

		void RegisterShopHandlers()
		{
			On<GetLatestPriceHeroRequest, GetLatestPriceHeroResponse>(ClientRequestCode.GetLatestPriceHeroRequest, (c, q, r) =>
			{
				r.LatestHeroPriceInfos = new List<HeroPriceInfo>();
				foreach (int id in Server.Catalog.HeroFaction.Keys)
					r.LatestHeroPriceInfos.Add(HeroPrice(id));
				return ServerResult.SUCCESS;
			});
			On<GetLatestPriceItemRequest, GetLatestPriceItemResponse>(ClientRequestCode.GetLatestPriceItemRequest, (c, q, r) =>
			{
				r.itemType = q.itemType;
				r.LatestItemPriceInfos = new List<ItemPriceInfo>();
				IEnumerable<int> ids = q.itemType == ItemType.SKIN ? Server.Catalog.SkinHero.Keys : q.itemType == ItemType.PORTRAIT ? Server.Catalog.Portraits : new int[0];
				foreach (int id in ids)
					r.LatestItemPriceInfos.Add(Price(q.itemType, id));
				return ServerResult.SUCCESS;
			});
			On<BuyHeroRequest, BuyHeroResponse>(ClientRequestCode.BuyHeroRequest, (c, q, r) => Buy(c, ItemType.HERO, q.HeroId));
			On<BuyHeroSkinRequest, BuyHeroSkinResponse>(ClientRequestCode.BuyHeroSkinRequest, (c, q, r) => Buy(c, ItemType.SKIN, q.HeroSkinId));
			On<BuyPortraitRequest, BuyPortraitResponse>(ClientRequestCode.BuyPortraitRequest, (c, q, r) => Buy(c, ItemType.PORTRAIT, q.PortraitId));
			On<UpdateWishlistRequest, UpdateWishlistResponse>(ClientRequestCode.UpdateWishlistRequest, (c, q, r) =>
			{
				string key = q.ItemType + ":" + q.ItemId;
				if (!q.IsAdd) { c.Me.Wishlist.Remove(key); return ServerResult.SUCCESS; }
				return c.Me.Wishlist.Add(key) ? ServerResult.SUCCESS : ServerResult.WISHLIST_ITEM_ALREADY_ADDED;
			});
			On<GiftItemRequest, GiftItemResponse>(ClientRequestCode.GiftItemRequest, (c, q, r) =>
			{
				Account to = Server.ById(q.ReceiverUId);
				if (to == null || to == c.Me) return ServerResult.INVALID_USERID;
				if (!Valid(q.ItemType, q.ItemId) || q.ItemType == ItemType.GOLD || q.ItemType == ItemType.GEM) return ServerResult.INVALID_ITEMID;
				if (Has(to, q.ItemType, q.ItemId)) return ServerResult.ITEM_ALREADY_PURCHASED;
				if (!Pay(c.Me, 0, Price(q.ItemType, q.ItemId).GiftGem)) return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
				to.Game.GiftsList.Add(new GiftListItem { SenderId = c.Me.UId, Message = string.Empty, ItemType = q.ItemType, ItemQuantity = 1, ItemId = q.ItemId, SentDate = DateTime.UtcNow });
				c.Invalidate(c.Me, UpdateDataType.PLAYERINFO);
				c.Invalidate(to, UpdateDataType.GAMEINFO);
				return ServerResult.SUCCESS;
			});
			On<ReceiveGiftRequest, ReceiveGiftResponse>(ClientRequestCode.ReceiveGiftRequest, (c, q, r) =>
			{
				GameInfo g = c.Me.Game;
				if (q.GiftId.HasValue)
				{
					Gift gift = g.Gifts.Find(x => x.Id == q.GiftId.Value);
					if (gift == null) return ServerResult.GIFT_DOES_NOT_EXIST;
					g.Gifts.Remove(gift);
					GiftData d = gift.Data ?? new GiftData();
					c.Me.Player.Gold += d.Gold;
					c.Me.Player.Gem += d.Gem;
					foreach (int id in d.Hero ?? new List<int>()) if (Valid(ItemType.HERO, id)) Grant(c.Me, ItemType.HERO, id, 1);
					foreach (int id in d.Skin ?? new List<int>()) Grant(c.Me, ItemType.SKIN, id, 1);
					foreach (int id in d.Portrait ?? new List<int>()) Grant(c.Me, ItemType.PORTRAIT, id, 1);
				}
				else
				{
					if (g.GiftsList.Count == 0) return ServerResult.GIFTLIST_IS_EMPTY;
					if (q.giftPos < 0 || q.giftPos >= g.GiftsList.Count) return ServerResult.GIFT_DOES_NOT_EXIST;
					GiftListItem item = g.GiftsList[q.giftPos];
					g.GiftsList.RemoveAt(q.giftPos);
					if (!Has(c.Me, item.ItemType, item.ItemId)) Grant(c.Me, item.ItemType, item.ItemId, item.ItemQuantity);
				}
				c.Invalidate(c.Me, UpdateDataType.GAMEINFO, UpdateDataType.PLAYERINFO);
				return ServerResult.SUCCESS;
			});
			On<AddBattleRewardRequest, AddBattleRewardResponse>(ClientRequestCode.AddBattleRewardRequest, (c, q, r) => Reward(c, true, out r.PrizeWon));
			On<SpinBattleRewardRequest, SpinBattleRewardResponse>(ClientRequestCode.SpinBattleRewardRequest, (c, q, r) => Reward(c, false, out r.PrizeWon));
			On<GetDonationRewardListRequest, GetDonationRewardListResponse>(ClientRequestCode.GetDonationRewardListRequest, (c, q, r) =>
			{
				r.DonationRewards = new List<DonationReward> { _donation };
				r.MyDonations = new Dictionary<long, int>();
				int mine;
				if (_donations.TryGetValue(c.Me.UId, out mine)) r.MyDonations[_donation.Id] = mine;
				return ServerResult.SUCCESS;
			});
			On<SendDonationRequest, SendDonationResponse>(ClientRequestCode.SendDonationRequest, (c, q, r) =>
			{
				if (q.DonationId != _donation.Id) return ServerResult.INVALID_DONATION_ID;
				if (_donation.Status != DonationRewardStatus.Donating) return ServerResult.INVALID_DONATION_INACTIVE;
				if (q.Amount <= 0 || !Pay(c.Me, 0, q.Amount)) return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
				int mine;
				_donations.TryGetValue(c.Me.UId, out mine);
				_donations[c.Me.UId] = mine + q.Amount;
				_donation.CurrentAmount += q.Amount;
				if (_donation.CurrentAmount >= _donation.ExpectedAmount)
				{
					_donation.Status = DonationRewardStatus.Active;
					_donation.ActiveTime = DateTime.UtcNow;
					_donation.EndTime = DateTime.UtcNow.AddHours(_donation.Duration);
				}
				r.GoldReward = q.Amount * 10;
				c.Me.Player.Gold += r.GoldReward;
				c.Invalidate(c.Me, UpdateDataType.PLAYERINFO);
				return ServerResult.SUCCESS;
			});
			On<GetDonationSummaryRequest, GetDonationSummaryResponse>(ClientRequestCode.GetDonationSummaryRequest, (c, q, r) =>
			{
				r.DonationSummary = new List<DonationLog>();
				if (q.DonationId != _donation.Id) return ServerResult.INVALID_DONATION_ID;
				foreach (KeyValuePair<long, int> d in _donations)
				{
					Account a = Server.ById(d.Key);
					r.DonationSummary.Add(new DonationLog { UId = a.UId, BattleTag = a.Profile.BattleTag, PortraitId = a.Profile.Portrait, Amount = d.Value });
				}
				r.DonationSummary.Sort((x, y) => y.Amount.CompareTo(x.Amount));
				for (int i = 0; i < r.DonationSummary.Count; i++) r.DonationSummary[i].Rank = i + 1;
				return ServerResult.SUCCESS;
			});
		}
	}
}

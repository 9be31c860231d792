using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Operation
{
    /// <summary>
    /// Team A is the heaven faction, team B the hell faction.
    /// </summary>
    public enum TeamType
    {
        A,
        B
    }

    /// <summary>
    /// Unlock progress of one faction, worked out on the client from the hero data and the cached
    /// player data: one entry per hero of the faction that is not yet owned and has unlock conditions.
    /// </summary>
    public class GetHeroUnlockProgressOperation : BaseOperation
    {
        public GetHeroUnlockProgressOperation(ServerManager parent) : base(parent) { }

        public TeamType GetTeamType { get; set; }
        public Dictionary<int, HeroUnlockConditions> UnlockInfo { get; set; }

        public override void Request()
        {
            Faction faction = GetTeamType == TeamType.A ? Faction.HEAVEN : Faction.HELL;
            GameInfo gameInfo = Manager.GameInfo;
            UnlockInfo = new Dictionary<int, HeroUnlockConditions>();
            foreach (KeyValuePair<int, HeroStats> hero in GameDataRepo.Repo_HeroStats)
            {
                string id = hero.Key.ToString();
                if (hero.Value.Faction != faction || !GameDataRepo.Repo_HeroUnlockConditions.ContainsKey(hero.Key)
                    || gameInfo.HeavenHeroesPurchased.ContainsKey(id) || gameInfo.HellHeroesPurchased.ContainsKey(id)
                    || gameInfo.HeavenHeroesUnlocked.Contains(hero.Key) || gameInfo.HellHeroesUnlocked.Contains(hero.Key))
                {
                    continue;
                }
                HeroUnlockConditions conditions = GameDataRepo.Repo_HeroUnlockConditions[hero.Key];
                HeroUnlockConditions progress = new HeroUnlockConditions();
                if (HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo(conditions, ref progress, Manager.HistoryRecord, gameInfo))
                {
                    HeroUnlockConditions.HasFulfill_ReqHeroInfo(conditions, ref progress, gameInfo);
                }
                UnlockInfo.Add(hero.Key, progress);
            }
            Response(ServerResult.SUCCESS, null);
        }
    }
}

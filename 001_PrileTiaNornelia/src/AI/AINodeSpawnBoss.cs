/*
 * Spawn-node variant that issues boss spawns and holds back while a boss of the AI player is still
 * tracked. It learns about bosses from the match's spawn-success and object-removed events,
 * subscribed in DoInit and unsubscribed in DoDestroy. It keeps their unique ids in a list, and
 * DoSpawn declines while that list is non-empty, which Execute turns into Fail.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.AI
{
    public class AINodeSpawnBoss : AINodeSpawn
    {
        /// <summary>
        /// Unique ids of the AI player's bosses reported as spawned and not yet reported as
        /// removed.
        /// </summary>
        private List<int> _bossUniqueIds = new List<int>();
        
        protected override void DoInit(Dictionary<string, string> data)
        {
            base.DoInit(data);
            Controller.Match.BattleHeroSpawnSucceed += OnBattleHeroSpawnSucceed;
            Controller.Match.BattleObjectRemoved += OnBattleObjectRemoved;
        }

        protected override void DoDestroy()
        {
            base.DoDestroy();
            Controller.Match.BattleHeroSpawnSucceed -= OnBattleHeroSpawnSucceed;
            Controller.Match.BattleObjectRemoved -= OnBattleObjectRemoved;
        }

        /// <summary>
        /// Any removed hero is matched by unique id, so ids that were never tracked leave the list
        /// unchanged.
        /// </summary>
        private void OnBattleObjectRemoved(object sender, BattleObjectRemovedEventArgs args)
        {
            if (args.Type == BattleObjectType.Hero)
            {
                _bossUniqueIds.RemoveAll(h => h == args.UniqueId);
            }
        }
        
        private void OnBattleHeroSpawnSucceed(object sender, BattleHeroSpawnSucceedEventArgs args)
        {
            // Only bosses owned by the AI player are recorded.
            if (args.IsBoss && args.PlayerIndex == Controller.AiPlayerIndex)
            {
                _bossUniqueIds.Add(args.UniqueId);
            }
        }

        private bool HaveActiveBoss()
        {
            return _bossUniqueIds.Count > 0;
        }
        
        /// <summary>
        /// heroIndex is passed as SpawnBoss's heroId argument. The lane check repeats the one in
        /// Execute for callers that bypass it.
        /// </summary>
        protected override bool DoSpawn(int heroIndex, int laneIndex)
        {
            if (HaveActiveBoss()) return false;
            
            if (laneIndex < 0 || laneIndex >= Controller.Match.Map.LaneCount)
            {
                laneIndex = Utilities.GenerateRandomNumber(Controller.Match.Map.LaneCount);
            }
            Controller.Match.SpawnBoss(Controller.AiPlayerIndex, heroIndex, laneIndex, Vector3D.Zero);
            return true;
        }
    }
}

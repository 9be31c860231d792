/*
 * Behaviour-tree node that asks the match to spawn one of the AI player's chosen heroes on a lane.
 * DoInit reads the slot, lane, force flag, lane-selection mode and an optional blackboard from the
 * node's string data once. Execute works out a lane from that mode and the live battle state on
 * every call. It falls back to a random slot or lane when the configured one is out of range, and
 * returns OnGoing until the hero's spawn interval has passed. It then hands the final pair to
 * DoSpawn, which subclasses override to issue a different spawn request while reusing the
 * selection logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.AI
{
    public class AINodeSpawn : AINode
    {
        /// <summary>
        /// Slot in player.ChosenHeroes. The default -1, which an empty value also sets, makes
        /// Execute pick a random slot.
        /// </summary>
        protected int UnitIndex = -1;
        /// <summary>
        /// Lane used when the spawn type leaves it alone. Execute replaces -1 or any value outside
        /// 0..LaneCount-1 with a random lane.
        /// </summary>
        protected int LaneIndex = -1;
        /// <summary>
        /// Forwarded unchanged to the spawn request. Empty text counts as false.
        /// </summary>
        protected bool ForceSpawn;
        
        /// <summary>
        /// When true, Execute replaces whatever lane the spawn type chose with the lane holding the
        /// fewest enemy heroes.
        /// </summary>
        private bool _avoidEnemyLane;
        private AiSpawnType _spawnType = AiSpawnType.None;

        /// <summary>
        /// Found through the bbId entry. It stays null without that entry, and then Intercept and
        /// Avoid leave the lane untouched.
        /// </summary>
        private AIBlackboard _blackboard;
        
        protected override void DoInit(Dictionary<string, string> data)
        {
            // Each entry is optional. A key that is present with empty text keeps the default, and
            // Convert throws on text that is not a valid number or boolean.
            if (data.ContainsKey("index"))
                UnitIndex = string.IsNullOrEmpty(data["index"]) ? -1 : Convert.ToInt32(data["index"]);

            if (data.ContainsKey("lane"))
                LaneIndex = string.IsNullOrEmpty(data["lane"]) ? -1 : Convert.ToInt32(data["lane"]);

            if (data.ContainsKey("forceSpawn"))
                ForceSpawn = !string.IsNullOrEmpty(data["forceSpawn"]) && Convert.ToBoolean(data["forceSpawn"]);

            if (data.ContainsKey("avoidEnemyLane"))
                _avoidEnemyLane = !string.IsNullOrEmpty(data["avoidEnemyLane"]) && Convert.ToBoolean(data["avoidEnemyLane"]);

            // The text must name an AI_SPAWN_TYPE member such as ON_OPEN_LANE. The result is used
            // as the AiSpawnType declared at the same position, and Enum.Parse throws for an
            // unknown name.
            if (data.ContainsKey("spawnType"))
                _spawnType = string.IsNullOrEmpty(data["spawnType"]) ? AiSpawnType.None : (AiSpawnType)Enum.Parse(typeof(AI_SPAWN_TYPE), data["spawnType"]);
            
            if(data.ContainsKey("bbId") && !string.IsNullOrEmpty(data["bbId"]))
            {
                int bbId = Convert.ToInt32(data["bbId"]);
                _blackboard = this.Controller.GetBlackboard(bbId);
            }
        }

        protected override void DoDestroy()
        {
        }

        /// <summary>
        /// Counts this player's active heroes per lane into a list of LaneCount + 1 entries,
        /// indices 0 through LaneCount, using each hero's LaneIndex directly as the index. Example:
        /// three lanes with heroes on lanes 0, 2 and 2 give [1, 0, 2, 0].
        /// </summary>
        private List<int> GetHeroCountOnLanes(int playerIndex)
        {
            List<int> result = new List<int>();
            for (int i = 0; i <= Controller.Match.Map.LaneCount; ++i)
            {
                result.Add(0);
            }
            for (int i=0; i<Controller.ActiveHeroes.Count; ++i)
            {
                if(Controller.ActiveHeroes[i].PlayerIndex == playerIndex)
                    result[Controller.ActiveHeroes[i].LaneIndex]++;
            }

            return result;
        }

        /// <summary>
        /// IndexOf returns the first position of the maximum, so ties go to the lowest index. The
        /// whole list, including its last entry, is searched, and with no heroes every count is 0
        /// and the result is 0.
        /// </summary>
        private int GetLaneWithMostUnits(int playerIndex)
        {
            var heroCount = GetHeroCountOnLanes(playerIndex);
            return heroCount.IndexOf(heroCount.Max());
        }
        
        /// <summary>
        /// Only the first LaneCount entries are kept before taking the minimum. With the counts [1,
        /// 0, 2, 0] it searches [1, 0, 2] and returns lane 1, and ties again go to the lowest lane.
        /// </summary>
        private int GetLaneWithLeastUnits(int playerIndex)
        {
            var heroCount = GetHeroCountOnLanes(playerIndex).Take(Controller.Match.Map.LaneCount).ToList();
            return heroCount.IndexOf(heroCount.Min());
        }

        /// <summary>
        /// Every choice is recomputed on each call from the fields and the current battle state. So
        /// after a call returns OnGoing, a later call may pick a different random slot or lane.
        /// </summary>
        public override AiNodeStatus Execute(float delta)
        {
            // Working copies keep the configured UnitIndex and LaneIndex unchanged across calls.
            int unitIndex = UnitIndex;
            int laneIndex = LaneIndex;
            var player = Controller.Match.GetPlayer(Controller.AiPlayerIndex);
            int targetLane = 0;
            float dist = 0;
            bool haveTarget = false;

            switch (_spawnType)
            {
                case AiSpawnType.None:
                    break;
                case AiSpawnType.OnMostEnemies:
                    // 1 - AiPlayerIndex turns index 0 into 1 and 1 into 0, giving the opposing
                    // player's index.
                    laneIndex = GetLaneWithMostUnits(1 - Controller.AiPlayerIndex);
                    break;
                case AiSpawnType.OnMostAllies:
                    laneIndex = GetLaneWithMostUnits(Controller.AiPlayerIndex);
                    break;
                case AiSpawnType.OnOpenLane:
                    // The lane changes only when the controller reports a target. Otherwise the
                    // configured lane stays and may still be randomised below.
                    haveTarget = Controller.GetNearestOpenEnemyDistAndLane(ref targetLane, ref dist);
                    if(haveTarget) laneIndex = targetLane;
                    break;
                case AiSpawnType.InterceptNearestEnemy:
                    haveTarget = Controller.GetNearestEnemyDistAndLane(ref targetLane, ref dist);
                    if(haveTarget) laneIndex = targetLane;
                    break;
                case AiSpawnType.Intercept:
                    // Takes a random lane from the blackboard's checkHeroLanes list, and an empty
                    // list fails the node. A missing blackboard or key leaves the lane unchanged.
                    if (_blackboard != null && _blackboard.Has("checkHeroLanes"))
                    {
                        var validLanes = _blackboard.Get("checkHeroLanes") as List<int>;
                        if(validLanes.Count == 0)
                            return AiNodeStatus.Fail;
                        laneIndex = validLanes[Utilities.GenerateRandomNumber(validLanes.Count)];
                    }
                    break;
                case AiSpawnType.Avoid:
                    // Picks a random lane in 0..LaneCount-1 that is absent from checkHeroLanes,
                    // and fails when the list already holds LaneCount entries. Example: three
                    // lanes and [0, 2] leave only lane 1.
                    if (_blackboard != null && _blackboard.Has("checkHeroLanes"))
                    {
                        var validLanes = _blackboard.Get("checkHeroLanes") as List<int>;
                        if(validLanes.Count == Controller.Match.Map.LaneCount)
                            return AiNodeStatus.Fail;
                        var finalLanes = new List<int>();
                        for (int i = 0; i < Controller.Match.Map.LaneCount; i++)
                        {
                            if(!validLanes.Contains(i))
                                finalLanes.Add(i);
                        }
                        laneIndex = finalLanes[Utilities.GenerateRandomNumber(finalLanes.Count)];
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Runs after the switch, so it overrides any lane the spawn type produced.
            if (_avoidEnemyLane)
            {
                laneIndex = GetLaneWithLeastUnits(1 - Controller.AiPlayerIndex);
            }

            // Tests the field, not the working copy. An out-of-range slot becomes a random one
            // from GetAvailableUnits, and a player with no chosen heroes fails the node.
            if (UnitIndex < 0 || UnitIndex >= player.ChosenHeroes.Count)
            {
                var availableUnits = GetAvailableUnits(player);
                if (availableUnits.Count > 0)
                {
                    unitIndex = Utilities.GenerateRandomNumber(availableUnits.Count);
                    unitIndex = availableUnits[unitIndex];
                }
                else
                {
                    return AiNodeStatus.Fail;
                }
            }

            // Last fallback: a lane still outside 0..LaneCount-1, such as the default -1 under
            // spawn type None, becomes a random lane.
            if (laneIndex < 0 || laneIndex >= Controller.Match.Map.LaneCount)
            {
                laneIndex = Utilities.GenerateRandomNumber(Controller.Match.Map.LaneCount);
            }

            // A positive interval is enforced per HeroId. Example: interval 3, battle time 10 and
            // last spawn at 8 give 2 < 3, so the node returns OnGoing and is run again later.
            if (Controller.MinContinuousSpawnTime > 0)
            {
                float timePassedSinceLastSpawn = Controller.Match.GetTimeSinceBattleStart() -
                                                 Controller.HeroLastSpawnTime[player.ChosenHeroes[unitIndex].HeroId];
                if (timePassedSinceLastSpawn < Controller.MinContinuousSpawnTime)
                {
                    return AiNodeStatus.OnGoing;
                }
            }

            // Success or Fail here reflects only what DoSpawn returns.
            return DoSpawn(unitIndex, laneIndex) ? AiNodeStatus.Success : AiNodeStatus.Fail;
        }

        /// <summary>
        /// Returns every slot index of ChosenHeroes, 0 through Count - 1, or an empty list when
        /// none are chosen.
        /// </summary>
        private List<int> GetAvailableUnits(BattleLogic.Player player)
        {
            List<int> result = new List<int>();
            for (int i = 0; i < player.ChosenHeroes.Count; ++i)
            {
                result.Add(i);
            }
            return result;
        }
        
        /// <summary>
        /// Issues a normal spawn at Vector3D.Zero and returns true once the request is made. An
        /// override that returns false makes Execute report Fail.
        /// </summary>
        protected virtual bool DoSpawn(int heroIndex, int laneIndex)
        {
            Controller.Match.Spawn(Controller.AiPlayerIndex, heroIndex, laneIndex, ForceSpawn, Domain.Vector3D.Zero);
            return true;
        }
    }
}

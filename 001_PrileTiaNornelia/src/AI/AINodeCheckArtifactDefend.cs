/*
 * Picks the lanes where an opposing hero has reached at least lanePos and the AI's own
 * lowest-positioned hero on that lane sits above 1 minus that enemy position. It publishes those
 * lanes under checkHeroLanes on the blackboard from bbId. Each Execute rebuilds two per-lane
 * caches from Controller.ActiveHeroes and then compares them lane by lane. The node succeeds when
 * any lane qualifies.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckArtifactDefend : AINode
    {
        /// <summary>
        /// _lanes holds the highest opposing Position per lane and _lanesWithDefender the lowest
        /// Position among the AI's heroes; both are sized LaneCount + 1 in DoInit, so the map must
        /// already exist when init runs.
        /// </summary>
        private readonly List<float> _lanes = new List<float>();
        private readonly List<float> _lanesWithDefender = new List<float>();

        private AIBlackboard _blackboard;
        private float _lanePos;

        protected override void DoInit(Dictionary<string, string> data) {
            if (!data.ContainsKey("lanePos") || string.IsNullOrEmpty(data["lanePos"])) {
                throw new Exception("AINodeCheckHeroNearArtifact node must have a lanePos value");
            }
            _lanePos = Convert.ToSingle(data["lanePos"]);

            if (!data.ContainsKey("bbId") || string.IsNullOrEmpty(data["bbId"])) {
                throw new Exception("AINodeCheckHeroNearArtifact node must have a blackboard id");
            }

            int index = Convert.ToInt32(data["bbId"]);
            _blackboard = Controller.GetBlackboard(index);

            for (var i = 0; i < Controller.Match.Map.LaneCount + 1; i++) {
                _lanes.Add(0f);
                _lanesWithDefender.Add(0f);
            }
        }

        protected override void DoDestroy() {
        }

        public override AiNodeStatus Execute(float delta) {
            // clear the cache
            for (int i = 0; i < Controller.Match.Map.LaneCount; i++) {
                _lanes[i] = 0f;
                // Starting at 1 means that a lane with no own hero keeps the lane unless the enemy
                // position is 0, because 1 - 0 < 1 is false.
                _lanesWithDefender[i] = 1f;
            }

            // cache units position on lanes
            foreach (AiHeroInfo hero in Controller.ActiveHeroes) {
                if (hero.PlayerIndex != Controller.AiPlayerIndex) {//only check opposition units
                    if (hero.Position > _lanes[hero.LaneIndex])//if not already closer opposition unit
                        _lanes[hero.LaneIndex] = hero.Position;
                }
                else { //check if unit is closer to artifact/front
                    if (hero.Position < _lanesWithDefender[hero.LaneIndex])//if not already closer unit
                        _lanesWithDefender[hero.LaneIndex] = hero.Position;
                }

            }

            // find which lanes have units near the artifact and send those to the blackboard
            var targetLanes = new List<int>();

            for (var i = 0; i < Controller.Match.Map.LaneCount; i++) {
                // Example with lanePos 0.7 and an enemy at 0.8, giving 1 - 0.8 = 0.2: an own hero
                // at 0.3 keeps the lane (0.2 < 0.3), one at 0.1 drops it, and no own hero keeps it
                // (0.2 < 1).
                if (_lanes[i] >= _lanePos && (1 - _lanes[i]) < _lanesWithDefender[i])
                    targetLanes.Add(i);
            }


            // A fresh list is stored on each call, replacing whatever another node wrote under the
            // same key.
            _blackboard.Set("checkHeroLanes", targetLanes);

            return targetLanes.Count > 0 ? AiNodeStatus.Success : AiNodeStatus.Fail;
        }
    }
}

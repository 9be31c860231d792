/*
 * Chooses a lane holding a hero with the configured id that the AI player does not own, and writes
 * that one lane under checkHeroLanes on the blackboard from bbId. The first Execute scans the
 * active heroes once and keeps IHero references, each with a fixed priority. Later calls only
 * reread each tower's owner, filter out the AI's own, keep the highest priority and pick one at
 * random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic.Heroes;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckTower : AINode
    {
        private int _id;
        private AIBlackboard _blackboard;
        private bool _scanned;

        private List<TowerEntry> _towers;

        private class TowerEntry
        {
            public IHero Ref;
            /// <summary>
            /// Set to 1 when the AI owned the tower at scan time, otherwise 0.
            /// </summary>
            public int Priority;
        }

        protected override void DoInit(Dictionary<string, string> data) {
            if (!data.ContainsKey("id") || string.IsNullOrEmpty(data["id"])) {
                throw new Exception("AINodeCheckTower node must have id");
            }
            _id = Convert.ToInt32(data["id"]);

            if (!data.ContainsKey("bbId") || string.IsNullOrEmpty(data["bbId"])) {
                throw new Exception("AINodeCheckHeroNearArtifact node must have a blackboard id");
            }

            int index = Convert.ToInt32(data["bbId"]);
            _blackboard = Controller.GetBlackboard(index);

            _towers = new List<TowerEntry>();
        }

        protected override void DoDestroy() {
        }

        public override AiNodeStatus Execute(float delta) {
            // The scan runs only once, so heroes with this id that appear later are never
            // considered.
            if (!_scanned)
            {
                _scanned = true;
                
                var match = Controller.Match as BattleLogic.Match;
                var heroes = match.ActiveHeroes;
                
                foreach (var activeHero in Controller.ActiveHeroes)
                {
                    // Heroes whose id differs from the configured id are skipped.
                    if (activeHero.HeroId != _id)
                        continue;
                
                    // Each AiHeroInfo is matched to the match's IHero by UniqueId; First throws if
                    // no such hero exists.
                    var tower = heroes.First(h => h.UniqueId == activeHero.UniqueId);
                    var priority = tower.PlayerIndex == Controller.AiPlayerIndex ? 1 : 0;
                
                    _towers.Add(new TowerEntry { Ref = tower, Priority = priority });
                }
            }
            var matches = new List<TowerEntry>();
            var max = -1;
            foreach (var tower in _towers)
            {
                // Ownership is read live from the IHero while Priority stays as scanned, so a
                // tower that the AI owned at scan time and no longer owns ranks above the rest.
                if (tower.Ref.PlayerIndex == Controller.AiPlayerIndex)
                {
                    continue;
                }
                
                matches.Add(tower);
                
                if (max < tower.Priority) max = tower.Priority;
            }

            // On Fail the blackboard is not written, so checkHeroLanes keeps whatever was stored
            // before.
            if (matches.Count == 0) return AiNodeStatus.Fail; 
            
            // Example: candidates with priorities 0, 1 and 0 leave only the priority-1 entry,
            // which the random pick then must choose.
            matches.RemoveAll(t => t.Priority != max);

            var index = Controller.Rand.Next(0, matches.Count);
            var list = new List<int> { matches[index].Ref.LaneIndex };
            _blackboard.Set("checkHeroLanes", list);
            return AiNodeStatus.Success;
        }
    }
}

/*
 * Collects the distinct lanes that hold heroes with any of the configured ids, owned by the
 * opponent or, with checkMyUnits, by the AI player. It stores them under checkHeroLanes on the
 * blackboard from bbId. The node succeeds when at least one lane was found and otherwise fails,
 * still writing the empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckHero : AINode
    {
        private readonly List<int> _lanes = new List<int>();
        private List<int> _ids;
        private bool _checkMyUnits;
        private AIBlackboard _blackboard;

        protected override void DoInit(Dictionary<string, string> data) {
            if (!data.ContainsKey("ids") || string.IsNullOrEmpty(data["ids"])) {
                throw new Exception("AINodeCheckHero node must have id list");
            }
	        string s = data["ids"];
	        string[] idList = s.Split(',');
			
			// ids is comma separated, for example "12,15"; every entry must parse as an integer or
			// DoInit throws.
			_ids = new List<int>(idList.Select( id => Convert.ToInt32(id)));

            if (!data.ContainsKey("bbId") || string.IsNullOrEmpty(data["bbId"])) {
                throw new Exception("AINodeAvoidHeroes node must have a blackboard id");
            }

            int index = Convert.ToInt32(data["bbId"]);
            _blackboard = Controller.GetBlackboard(index);

            if (data.ContainsKey("checkMyUnits")) _checkMyUnits = !string.IsNullOrEmpty(data["checkMyUnits"]) && Convert.ToBoolean(data["checkMyUnits"]);
        }

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta) {
            int playerIndex = _checkMyUnits ? Controller.AiPlayerIndex : 1 - Controller.AiPlayerIndex;

            // _lanes is the same instance the blackboard holds, so clearing it here also changes
            // what readers of checkHeroLanes see.
            _lanes.Clear();
            // check all units
            foreach (AiHeroInfo hero in Controller.ActiveHeroes) {
                if (hero.PlayerIndex == playerIndex && _ids.Contains(hero.HeroId)) {
                    // Each lane is kept once, in the order its first matching hero appears.
                    if (!_lanes.Contains(hero.LaneIndex))
                        _lanes.Add(hero.LaneIndex);
                }
            }

            _blackboard.Set("checkHeroLanes", _lanes);

            return _lanes.Count > 0 ? AiNodeStatus.Success : AiNodeStatus.Fail;
        }
    }
}

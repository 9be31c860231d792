/*
 * Finds the lanes that hold heroes with any of the configured ids, owned by the opponent or, with
 * checkMyUnits, by the AI player. It publishes them under avoidLanes on the blackboard picked by
 * bbId. The lane list is rebuilt on each Execute, and the node succeeds only when at least one
 * lane was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrileTia.Nornelia.AI
{


    public class AINodeAvoidHeroes : AINode
    {
        private readonly List<int> _lanesToAvoid = new List<int>();
        private List<int> _ids;
        private bool _checkMyUnits;
        private AIBlackboard _blackboard;

        protected override void DoInit(Dictionary<string, string> data) {
            if (!data.ContainsKey("ids") || string.IsNullOrEmpty(data["ids"])) {
                throw new Exception("AINodeAvoidHeroes node must have id list");
            }
			string s = data["ids"];
			string[] idList = s.Split(',');
			
			// ids is a comma-separated list such as "3,7"; an empty entry, as in "3,,7", makes
			// Convert.ToInt32 throw during init.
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

        public override AiNodeStatus Execute(float delta)
        {
			// The opponent index is 1 - AiPlayerIndex, so AI player 0 looks at player 1 and AI
			// player 1 looks at player 0.
			int ownerIndex = _checkMyUnits ? Controller.AiPlayerIndex : 1 - Controller.AiPlayerIndex;

			_lanesToAvoid.Clear();
			
			foreach(var hero in Controller.ActiveHeroes) {
				if(hero.PlayerIndex==ownerIndex && _ids.Contains(hero.HeroId) && !_lanesToAvoid.Contains(hero.LaneIndex)) {
					_lanesToAvoid.Add(hero.LaneIndex);
				}
			}
			
			// The blackboard holds this node's own list, which is cleared and refilled on the next
			// Execute, and it is written even when empty.
			_blackboard.Set("avoidLanes", _lanesToAvoid);
			return _lanesToAvoid.Count>0 ? AiNodeStatus.Success : AiNodeStatus.Fail;
        }
    }
}

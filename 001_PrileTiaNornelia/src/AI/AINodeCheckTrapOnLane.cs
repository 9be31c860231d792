/*
 * Requires trapid and laneindex at init; when run, it succeeds only if the lane index lies inside
 * the map's lanes.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckTrapOnLane : AINode
    {
        private int _laneIndex;
        private int _trapId;

        protected override void DoInit(Dictionary<string, string> data) {
            if (!data.ContainsKey("trapid") || string.IsNullOrEmpty(data["trapid"]) || !data.ContainsKey("laneindex") || string.IsNullOrEmpty(data["laneindex"])) {
                throw new Exception("AINodeCheckTrapOnLane node must have trapid value and lane index value");
            }
            _trapId = Convert.ToInt32(data["trapid"]);
            _laneIndex = Convert.ToInt32(data["laneindex"]);
        }

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
			// Valid lanes run from 0 to LaneCount - 1, so with 3 lanes an index of 3 or -1 fails;
			// the current map is read on each call.
			if(_laneIndex<0 || _laneIndex>=Controller.Match.Map.LaneCount) {
				return AiNodeStatus.Fail;
			}
            return AiNodeStatus.Success;
        }
    }
}

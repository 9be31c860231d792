/*
 * Checks whether the hero count of the opponent, or of the AI player when checkMyUnits is set,
 * lies within an inclusive min to max range read from the node data.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{

    public class AINodeCheckActiveUnits : AINode
    {
        private bool _checkMyUnits;
        private int _minActiveUnits;
        /// <summary>
        /// With neither key set the range is left open, so any count from 0 upward succeeds; an
        /// empty value also restores the default.
        /// </summary>
        private int _maxActiveUnits = 2147483647;

        protected override void DoInit(Dictionary<string, string> data) {
            if (data.ContainsKey("checkMyUnits")) _checkMyUnits = !string.IsNullOrEmpty(data["checkMyUnits"]) && Convert.ToBoolean(data["checkMyUnits"]);
            if (data.ContainsKey("min")) _minActiveUnits = string.IsNullOrEmpty(data["min"]) ? 0 : Convert.ToInt32(data["min"]);
            if (data.ContainsKey("max")) _maxActiveUnits = string.IsNullOrEmpty(data["max"]) ? Int32.MaxValue : Convert.ToInt32(data["max"]);
        }

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
	        int num = _checkMyUnits ? Controller.GetHeroCount(Controller.AiPlayerIndex) : Controller.GetHeroCount(1 - Controller.AiPlayerIndex);
	        // Both bounds are inclusive: with min 2 and max 4, counts of 2, 3 and 4 succeed, and 1
	        // or 5 fail.
	        if (num >= _minActiveUnits && num <= _maxActiveUnits) {
		        return AiNodeStatus.Success;
	        }
	        return AiNodeStatus.Fail;
        }
    }
}

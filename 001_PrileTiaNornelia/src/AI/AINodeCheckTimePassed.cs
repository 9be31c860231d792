/*
 * Compares the time since battle start with a configured threshold, succeeding before the
 * threshold when execBefore is set and after it otherwise.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckTimePassed : AINode
    {
        private bool _execBefore;
        private int _time;

        protected override void DoInit(Dictionary<string, string> data) {
            if (data.ContainsKey("execBefore")) _execBefore = !string.IsNullOrEmpty(data["execBefore"]) && Convert.ToBoolean(data["execBefore"]);
            if (data.ContainsKey("time")) _time = string.IsNullOrEmpty(data["time"]) ? 0 : Convert.ToInt32(data["time"]);
        }

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            if (_execBefore) {
                // Both comparisons are strict, so at exactly the threshold neither mode succeeds;
                // with time 30, a value of 29 passes only execBefore and 31 passes only the
                // default mode.
                return (Controller.Match.GetTimeSinceBattleStart() < _time) ? AiNodeStatus.Success : AiNodeStatus.Fail;
            }
            return (Controller.Match.GetTimeSinceBattleStart() > _time) ? AiNodeStatus.Success : AiNodeStatus.Fail;
        }
    }
}

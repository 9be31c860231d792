/*
 * Runs its first child a configured number of times and counts each finished run, whether it
 * succeeded or failed. It reports OnGoing until the count is met, and the child's own result never
 * reaches the parent.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public class AIDecoratorLoop : AIDecoratorNode
    {
        private int _count;
        private int _current;

        protected override void DoInit(Dictionary<string, string> data) {
            base.DoInit(data);

            if (!data.ContainsKey("count") || string.IsNullOrEmpty(data["count"])) {
                throw new Exception("AIDecoratorLoop node must have count value");
            }
            _count = Convert.ToInt32(data["count"]);
        }

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            // With count 2, two finishing runs move _current to 1 and then 2, each call returning
            // OnGoing; the third call resets it to 0 and returns Success without running the
            // child. A count of 0 or less succeeds on every call.
            if (_current < _count) {
                AiNodeStatus res = Nodes[0].Execute(delta);
                if(res == AiNodeStatus.Success || res == AiNodeStatus.Fail)
                    _current++;
                return AiNodeStatus.OnGoing;
            }

            _current = 0;
            return AiNodeStatus.Success;
        }
    }
}

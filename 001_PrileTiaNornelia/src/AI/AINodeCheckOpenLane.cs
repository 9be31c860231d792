/*
 * Succeeds when Controller.GetNearestOpenEnemyDistAndLane returns true; the lane and distance it
 * writes back are discarded, and no node settings are read.
 */
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckOpenLane : AINode
    {
        protected override void DoInit(Dictionary<string, string> data) {
        }

        protected override void DoDestroy() {
        }

        public override AiNodeStatus Execute(float delta) {
            int lane = 0;
            float dist = 0f;
            return Controller.GetNearestOpenEnemyDistAndLane(ref lane, ref dist) ? AiNodeStatus.Success : AiNodeStatus.Fail;
        }
    }
}

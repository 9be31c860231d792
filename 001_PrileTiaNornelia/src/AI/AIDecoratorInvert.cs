/*
 * Flips the result of its first child, Nodes[0], swapping Success and Fail and passing OnGoing
 * through, so a running child keeps the decorator running.
 */
using System;

namespace PrileTia.Nornelia.AI
{
    public class AIDecoratorInvert : AIDecoratorNode
    {
        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            // Any status outside the three known values throws ArgumentOutOfRangeException instead
            // of being mapped.
            switch (Nodes[0].Execute(delta))
            {
                case AiNodeStatus.Fail:
                    return AiNodeStatus.Success;
                case AiNodeStatus.Success:
                    return AiNodeStatus.Fail;
                case AiNodeStatus.OnGoing:
                    return AiNodeStatus.OnGoing;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

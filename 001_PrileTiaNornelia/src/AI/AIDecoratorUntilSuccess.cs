/*
 * Repeats its first child until it succeeds; the child's Fail and OnGoing both become OnGoing, so
 * a failing child is simply run again on the next call.
 */
namespace PrileTia.Nornelia.AI
{
    public class AIDecoratorUntilSuccess : AIDecoratorNode
    {
        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            AiNodeStatus res = Nodes[0].Execute(delta);
            if (res == AiNodeStatus.Success)
                return AiNodeStatus.Success;
            return AiNodeStatus.OnGoing;
        }
    }
}

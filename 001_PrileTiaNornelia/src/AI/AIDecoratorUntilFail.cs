/*
 * Repeats its first child until that child fails and turns that Fail into Success; the child's
 * Success and OnGoing both come back as OnGoing.
 */
namespace PrileTia.Nornelia.AI
{
    public class AIDecoratorUntilFail : AIDecoratorNode
    {
        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            AiNodeStatus res = Nodes[0].Execute(delta);
            if (res == AiNodeStatus.Fail)
                return AiNodeStatus.Success;
            return AiNodeStatus.OnGoing;
        }
    }
}

/*
 * Passes through its first child's result, OnGoing included, until that child first returns
 * Success or Fail. From then on it returns Success without running the child, and nothing here
 * clears _ran.
 */
namespace PrileTia.Nornelia.AI
{
    public class AIDecoratorOnce : AIDecoratorNode
    {
        private bool _ran;

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            if (!_ran) {
                AiNodeStatus res = Nodes[0].Execute(delta);
                if (res != AiNodeStatus.OnGoing)
                    _ran = true;
                return res;
            }
            return AiNodeStatus.Success;
        }
    }
}

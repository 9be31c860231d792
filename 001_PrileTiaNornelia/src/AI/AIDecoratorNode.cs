/*
 * Base for single-child wrappers; its DoInit reads no settings, and AIDecoratorLoop calls it
 * before reading its own count.
 */
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public abstract class AIDecoratorNode : AINode
    {
        protected override void DoInit(Dictionary<string, string> data)
        {
            
        }

        public abstract override AiNodeStatus Execute(float delta);
    }
}

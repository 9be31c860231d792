/*
 * Succeeds when the AI player's hero cooldown slot at the configured index is spent, read fresh
 * from the match on each call.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckHeroCooldown : AINode
    {
        private int _heroIndex;

        protected override void DoInit(Dictionary<string, string> data) {
            if (!data.ContainsKey("index") || string.IsNullOrEmpty(data["index"])) {
                throw new Exception("AINodeCheckHeroCooldown node must have an index");
            }
            _heroIndex = Convert.ToInt32(data["index"]);
        }

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            // Values at or below 0.00001 count as zero, which absorbs float rounding; the index is
            // used as given, so it must fall within the Cooldown array.
            return Controller.Match.GetPlayer(Controller.AiPlayerIndex).Cooldown[_heroIndex] <= 0.00001f
                ? AiNodeStatus.Success
                : AiNodeStatus.Fail;
        }
    }
}

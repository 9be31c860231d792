/*
 * Succeeds when the AI player's combo cooldown at the configured index has run out, reading
 * ComboCooldown from the match on each call.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckComboCooldown : AINode
    {
        private int _comboIndex;

        protected override void DoInit(Dictionary<string, string> data) {
            if (!data.ContainsKey("index") || string.IsNullOrEmpty(data["index"])) {
                throw new Exception("AINodeCheckComboCooldown node must have an index");
            }
            _comboIndex = Convert.ToInt32(data["index"]);
        }

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            // The 0.00001 threshold treats tiny float remainders as finished, so a cooldown of
            // 0.000005 counts as ready.
            return Controller.Match.GetPlayer(Controller.AiPlayerIndex).ComboCooldown[_comboIndex] <= 0.00001f
                ? AiNodeStatus.Success
                : AiNodeStatus.Fail;
        }
    }
}

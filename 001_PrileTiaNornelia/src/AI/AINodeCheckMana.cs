/*
 * Succeeds when the AI player's CurrentMana is above min and at most max.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{

    public class AINodeCheckMana : AINode
    {
        private int _min;
        private int _max = 100;

        protected override void DoInit(Dictionary<string, string> data) {
            if (data.ContainsKey("min")) _min = string.IsNullOrEmpty(data["min"]) ? 0 : Convert.ToInt32(data["min"]);
            // An absent "max" key leaves 100, as an empty one does.
            if (data.ContainsKey("max")) _max = string.IsNullOrEmpty(data["max"]) ? 100 : Convert.ToInt32(data["max"]);
        }

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            int mana = Controller.Match.GetPlayer(Controller.AiPlayerIndex).CurrentMana;

            // The lower bound is exclusive: with the defaults 0 and 100, mana 0 fails, 1 through
            // 100 succeed, and 101 fails.
            if (mana > _min && mana <= _max) {
                return AiNodeStatus.Success;
            }

            return AiNodeStatus.Fail;
        }
    }
}

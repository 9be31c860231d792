/*
 * Succeeds as soon as one active hero belongs to the chosen player, carries the configured id and
 * has no flag bits set; otherwise it fails.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckSpire : AINode
    {
        private int _spireId;
        private bool _checkMyUnits;

        protected override void DoInit(Dictionary<string, string> data) {
            if (!data.ContainsKey("id") || string.IsNullOrEmpty(data["id"])) {
                throw new Exception("AINodeCheckSpire node must have id");
            }
            _spireId = Convert.ToInt32(data["id"]);

            if (data.ContainsKey("checkMyUnits")) _checkMyUnits = !string.IsNullOrEmpty(data["checkMyUnits"]) && Convert.ToBoolean(data["checkMyUnits"]);
        }

        protected override void DoDestroy() {
        }

        public override AiNodeStatus Execute(float delta) {
            // By default the opponent's heroes are checked; checkMyUnits switches the check to the
            // AI player.
            int playerIndex = _checkMyUnits ? Controller.AiPlayerIndex : 1 - Controller.AiPlayerIndex;

            // check all units
            foreach (AiHeroInfo hero in Controller.ActiveHeroes) {
                // Flags == 0u requires every bit to be clear, so a matching hero with any flag set
                // does not count.
                if (hero.PlayerIndex == playerIndex && hero.HeroId == _spireId && hero.Flags == 0u)
                {
                    return AiNodeStatus.Success;
                }
            }
            return AiNodeStatus.Fail;
        }
    }
}

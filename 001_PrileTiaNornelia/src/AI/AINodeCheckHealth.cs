/*
 * Succeeds when the AI player's CurrentHealth lies above minhealth and at or below health.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
    public class AINodeCheckHealth : AINode
    {

        private float _healthTrigger = 1f;
        private float _minHealthTrigger;

        protected override void DoInit(Dictionary<string, string> data) {
            if (data.ContainsKey("health")) _healthTrigger = string.IsNullOrEmpty(data["health"]) ? 1f : Convert.ToSingle(data["health"]);
            if (data.ContainsKey("minhealth")) _minHealthTrigger = string.IsNullOrEmpty(data["minhealth"]) ? 0f : Convert.ToSingle(data["minhealth"]);
        }

        protected override void DoDestroy()
        {
        }

        public override AiNodeStatus Execute(float delta)
        {
            float health = Controller.Match.GetPlayer(Controller.AiPlayerIndex).CurrentHealth;

            // The lower bound is exclusive and the upper inclusive: with minhealth 0.25 and health
            // 0.5, a value of 0.5 succeeds and 0.25 fails. Without either key the range is above 0
            // up to 1.
            if (health > _minHealthTrigger && health <= _healthTrigger) {
                return AiNodeStatus.Success;
            }

            return AiNodeStatus.Fail;
        }
    }
}

/*
 * Spawn-node variant that places one of the AI player's chosen combos at a fraction along the AI's
 * own path on the selected lane. The fraction is read from the lanepos entry.
 */
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.AI
{
    public class AINodeSpawnCombo : AINodeSpawn
    {
        /// <summary>
        /// Fraction handed to GetPositionByPercentage. An absent or empty lanepos gives 0.
        /// </summary>
        private float _spawnPos;

        protected override void DoInit(Dictionary<string, string> data)
        {
            base.DoInit(data);
            if (data.ContainsKey("lanepos"))
                _spawnPos = string.IsNullOrEmpty(data["lanepos"]) ? 0 : System.Convert.ToSingle(data["lanepos"]);
        }

        protected override bool DoSpawn(int heroIndex, int laneIndex)
        {
            Player player = Controller.Match.GetPlayer(Controller.AiPlayerIndex);

            // The slot chosen by Execute is checked again against ChosenCombos, whose range can
            // differ from that of ChosenHeroes. An out-of-range value becomes a random combo slot.
            if (heroIndex < 0 || heroIndex >= player.ChosenCombos.Count)
            {
                heroIndex = Utilities.GenerateRandomNumber(player.ChosenCombos.Count);
            }
            
            if (laneIndex < 0 || laneIndex >= Controller.Match.Map.LaneCount)
            {
                laneIndex = Utilities.GenerateRandomNumber(Controller.Match.Map.LaneCount);
            }
            // First throws InvalidOperationException when the map has no path for this lane and
            // the AI player.
            PathInfo initialPath = Controller.Match.Map.Paths.First(p => p.LaneIndex == laneIndex && p.PlayerIndex == Controller.AiPlayerIndex);
            
            Controller.Match.SpawnCombo(Controller.AiPlayerIndex, heroIndex, laneIndex, initialPath.GetPositionByPercentage(_spawnPos), ForceSpawn);
            return true;
        }
    }
}

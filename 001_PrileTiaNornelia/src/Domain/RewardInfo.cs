/*
 * A plain reward bundle: amounts of gold and gems plus lists of integer ids for heroes, skins,
 * portraits and frames.
 */
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{
    public class RewardInfo
    {
        public int Gold { get; set; }
        public int Gem { get; set; }
        public List<int> Hero { get; set; }
        public List<int> Skin { get; set; }
        public List<int> Portrait { get; set; }
        public List<int> Frame { get; set; }
    }
}

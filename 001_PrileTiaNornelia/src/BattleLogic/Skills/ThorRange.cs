/*
 * Overrides the shot from Range so that it spawns the configured object at the owner's world
 * position in its lane, with an empty target list.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    using System.Collections.Generic;
    using PrileTia.Nornelia.BattleLogic.Heroes;

    /// <inheritdoc />
    public class ThorRange : Range
    {
        /// <inheritdoc />
        protected override void Shoot()
        {
            this.Match.SpawnById(Owner, this.Index, this.Stats.SpawnType, this.Stats.SpawnId, this.Owner.LaneIndex, new List<IHero>(), Owner.WorldPosition);
        }
    }
}

/*
 * Orders heroes by squared distance from an owner hero, by target priority, or by either one with
 * the other as tie-breaker, for use as an IComparer<IHero> in sorting calls.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.BattleLogic
{
    public class HeroSort : IComparer<IHero>
    {
        /// <summary>
        /// Must be set before sorting in any mode that uses distance. The Priority-only mode never
        /// reads it.
        /// </summary>
        public IHero Owner;
        public BattleSortCondition Cond;
        /// <summary>
        /// The order is ascending: a negative result puts x first, so nearer heroes and lower
        /// TargetPriority values come first. Any Cond not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int Compare(IHero x, IHero y)
        {
            switch (Cond)
            {
                case BattleSortCondition.Distance:
                    return CompareDistance(x, y);
                case BattleSortCondition.Priority:
                    return ComparePriority(x, y);
                case BattleSortCondition.DistancePriority:
                {
                    int compare = CompareDistance(x, y);
                    if (compare != 0)
                        return compare;
                    return ComparePriority(x, y);
                }
                case BattleSortCondition.PriorityDistance:
                {
                    var compare = ComparePriority(x, y);
                    if (compare != 0)
                        return compare;

                    return CompareDistance(x, y);
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private int ComparePriority(IHero x, IHero y)
        {
            return x.Stats.TargetPriority > y.Stats.TargetPriority ? 1 : x.Stats.TargetPriority < y.Stats.TargetPriority ? -1 : 0;
        }
        private int CompareDistance(IHero x, IHero y)
        {
            // Squared length keeps the same order as true distance without taking a square root.
            // Example: with the owner at the origin, x at (3,0,0) gives 9 and y at (0,2,0) gives
            // 4, so the result is 1 and y sorts before x.
            var lengthX = (x.WorldPosition - Owner.WorldPosition).LengthSquare;
            var lengthY = (y.WorldPosition - Owner.WorldPosition).LengthSquare;

            return lengthX > lengthY ? 1 : lengthX < lengthY ? -1 : 0;
        }
    }
}

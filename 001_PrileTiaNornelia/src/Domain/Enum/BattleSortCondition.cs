/*
 * Keys by which battle candidates are ordered, alone or paired.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum BattleSortCondition
    {
        Distance,
        Priority,
        DistancePriority,
        PriorityDistance
    }
}

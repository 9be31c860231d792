/*
 * Match formats; their values 0 to 2 follow declaration order.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum MatchMode
    {
        OneOnOne,
        TwoOnTwo,
        TwoCoop
    }
}

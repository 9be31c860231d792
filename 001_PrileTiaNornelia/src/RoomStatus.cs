/*
 * Room open state, room category and currency kind. CurrencyType fixes Gem at 0 and Gold at 1 and
 * adds upper-case aliases.
 */
namespace PrileTia.Nornelia
{
    public enum RoomStatus
    {
        Close,
        Open
    }
    
    public enum RoomType
    {
        Ranked,
        NonRanked,
        FriendPvp,
        LeagueOfGods,
        AmateurLeague
    }
    
    public enum CurrencyType
    {
        Gem = 0,
        Gold = 1,
        GEMS = Gem,
        GOLD = Gold
    }
}

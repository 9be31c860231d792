/*
 * Account kinds, including AI and Boss; Guest and GUEST both equal GuestAccount (1).
 */
namespace PrileTia.Nornelia.UserType
{
    public enum AccountType
    {
        ActualAccount,
        GuestAccount,
        GameMasterAccount,
        AI,
        Boss,
        Guest = GuestAccount,
        GUEST = GuestAccount
    }
}

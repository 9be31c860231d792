/*
 * Donation reward stages from -1 upward. The upper-case names are aliases, and REACHED and
 * REWARDED both equal Active.
 */
namespace PrileTia.Nornelia.Domain
{
    public enum DonationRewardStatus
    {
        Inactive = -1,
        Pending = 0,
        Donating = 1,
        Reached = 2,
        Active = 3,
        ENABLED = Pending,
        ACTIVE = Donating,
        COMPLETED = Reached,
        REACHED = Active,
        REWARDED = Active,
    }
}

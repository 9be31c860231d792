/*
 * Whether something carries a reward, with None as the 0 default.
 */
namespace PrileTia.Nornelia.Domain
{
    public enum Rewardable
    {
        None,
        NoRewarded,
        Rewarded,
    }
}

/*
 * Kinds of in-app purchase, GOLD (0) through COMMANDER (3).
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum IAPType
    {
        GOLD,
        GEM,
        BUNDLE,
        COMMANDER
    }
}

/*
 * Five named flag colors, with implicit values from Red as 0 to Purple as 4.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags
{
    public enum ReceivableFlagColors
    {
        Red,
        Orange,
        Green,
        Blue,
        Purple
    }
}

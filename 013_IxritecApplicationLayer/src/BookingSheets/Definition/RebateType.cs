/*
 * Rebate kinds: variable rate or fixed rate.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public enum RebateType
    {
        VariableRate,
        FixedRate
    }
}

/*
 * Rebate rate kinds: variable is 0, the default; fixed is 1.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public enum RebateType
    {
        VariableRate = 0,
        FixedRate = 1
    }
}

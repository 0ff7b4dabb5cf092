/*
 * The history check passed: IsCompliant is always true and no count is carried.
 */
namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class HistoricalPasswordCompliantInfo : HistoricalPasswordInfo
    {
        internal override bool IsCompliant
        {
            get
            {
                return true;
            }
        }
    }
}

/*
 * The history check failed: IsCompliant is always false. The count of previous passwords the new
 * one must differ from comes from the failure response and chooses singular or plural wording.
 */
namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class HistoricalPasswordNotCompliantInfo : HistoricalPasswordInfo
    {
        internal override bool IsCompliant
        {
            get
            {
                return false;
            }
        }

        internal HistoricalPasswordNotCompliantInfo(int numberOfPreviousPasswordsThatHaveToBeDifferentThanNew)
        {
            NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew = numberOfPreviousPasswordsThatHaveToBeDifferentThanNew;
        }

        internal int NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew { get; private set; }
    }
}

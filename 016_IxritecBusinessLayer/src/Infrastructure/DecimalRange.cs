/*
 * Tests nullable decimals against optional inclusive bounds. A null bound means no limit on that
 * side, and a null value always counts as in range.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public class DecimalRange : Range<decimal?>
    {
        internal DecimalRange(decimal? minimum, decimal? maximum) : base(minimum, maximum)
        {
        }

        /// <summary>
        /// Both ends are inclusive: with Minimum 0 and Maximum 10, the values 0 and 10 pass and
        /// 10.5 fails.
        /// </summary>
        public bool IsInRange(decimal? value)
        {
            var isInRange = true;
            if (value != null)
            {
                if (Minimum != null && Maximum != null)
                {
                    isInRange = Minimum <= value && value <= Maximum;
                }
                else if (Minimum != null)
                {
                    isInRange = Minimum <= value;
                }
                else if (Maximum != null)
                {
                    isInRange = value <= Maximum;
                }
            }

            return isInRange;
        }

        public bool IsNegativeValuesOnly()
        {
            // With lifted comparison, Maximum <= 0 is false when Maximum is null, so an open upper
            // bound returns false. Minimum 0 with Maximum 0 also returns false, while Minimum -5
            // with Maximum 0 returns true.
            return (Minimum == null || Minimum < 0) && Maximum <= 0;
        }
    }
}

/*
 * Boolean compensation my-only filter that offers true and false as choices and starts with true
 * selected.
 */
namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class CompensationMyOnlyStatisticsFilter : StatisticsFilterOneFromManyFilter<bool>
    {
        public CompensationMyOnlyStatisticsFilter()
            : base(StatisticsFilterType.CompensationMyOnly, new []{true,false}, GetIsActive)
        {
            Value = true;
        }

        private static bool GetIsActive(bool b)
        {
            return b;
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, bool value)
        {
            settings.SetCompensationMyOnly(value);

            // The flag doubles as the active state: true is active and false is inactive, matching
            // GetIsActive.
            return value;
        }
    }
}

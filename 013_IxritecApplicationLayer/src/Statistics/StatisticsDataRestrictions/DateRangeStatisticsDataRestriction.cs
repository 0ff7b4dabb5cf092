/*
 * Restricts statistics to a date range from optional From and Till bounds and reports the
 * DateRange restriction type.
 */
using System;

namespace Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions
{
    public class DateRangeStatisticsDataRestriction : StatisticsDataRestriction
    {
        /// <summary>
        /// Either bound may be null, and both are stored as given.
        /// </summary>
        public DateRangeStatisticsDataRestriction(DateTime? from, DateTime? till)
        {
            From = from;
            Till = till;
        }

        public DateTime? From { get; }
        public DateTime? Till { get; }

        internal override StatisticsDataRestrictionType Type
        {
            get { return StatisticsDataRestrictionType.DateRange; }
        }
    }
}

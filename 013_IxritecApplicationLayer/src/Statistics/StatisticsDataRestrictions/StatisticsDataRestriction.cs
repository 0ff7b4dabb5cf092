/*
 * Abstract base for statistics data restrictions. Each subclass names its kind through the
 * internal Type property.
 */
using System;

namespace Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions
{
    public abstract class StatisticsDataRestriction
    {
        internal abstract StatisticsDataRestrictionType Type { get; }

        protected StatisticsDataRestriction()
        {
        }
    }
}

/*
 * Identifies a statistic by its StatisticType. Key defaults to the type's name and can be
 * overridden by subclasses.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class Statistic
    {
        internal Statistic(StatisticType type)
        {
            Type = type;
        }

        public StatisticType Type { get; }

        public virtual string Key
        {
            get
            {               
                return Type.ToString();
            }                
        }

        /// <summary>
        /// Equality looks only at Type, so two statistics of the same type are equal even if their
        /// runtime class or Key differ. Null or non-Statistic objects compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            Statistic statistic = obj as Statistic;
            if (statistic != null)
            {
                isEqual = statistic.Type == Type;
            }
            return isEqual;
        }
    }
}

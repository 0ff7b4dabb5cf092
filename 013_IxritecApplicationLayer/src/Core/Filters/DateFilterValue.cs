/*
 * Holds one date filter as a comparison operator and an optional date. The internal constructor
 * limits creation to this assembly.
 */
using System;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Core.Filters
{

    public class DateFilterValue
    {
        [ParameterlessConstructor]
        internal DateFilterValue()
        {
        }

        public FilterSettingOperator Operator { get; set; }

        public DateTime? Date { get; set; }

        public bool Equals(DateFilterValue filterValue)
        {
            // The static object.Equals is used for both fields, so two values whose Date is null
            // compare as equal when their operators match.
            return filterValue != null && Equals(filterValue.Operator, Operator) && Equals(filterValue.Date, Date);
        }
    }
}

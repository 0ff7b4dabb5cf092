/*
 * Mutable pair of comparison operator and optional decimal amount, with the same shape and
 * equality rules as CustomerOpportunityValueFilterValue.
 */
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Filters;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class GenInfoDecimalFilterValue
    {
        [ParameterlessConstructor]
        internal GenInfoDecimalFilterValue()
        {
        }

        public FilterSettingOperator Operator { get; set; }

        public decimal? Value { get; set; }

        /// <summary>
        /// An overload, not an override of object.Equals, so other comparisons stay by reference; a
        /// null argument yields false.
        /// </summary>
        public bool Equals(GenInfoDecimalFilterValue filterValue)
        {
            return filterValue != null
                   && Equals(filterValue.Value, Value)
                   && Equals(filterValue.Operator, Operator);
        }
    }
}

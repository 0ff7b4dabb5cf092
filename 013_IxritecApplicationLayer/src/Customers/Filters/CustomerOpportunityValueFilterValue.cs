/*
 * Mutable pair of comparison operator and optional amount held by CustomerOpportunityValueFilter.
 */
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Filters;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerOpportunityValueFilterValue
    {
        [ParameterlessConstructor]
        internal CustomerOpportunityValueFilterValue()
        {
        }

        public FilterSettingOperator Operator { get; set; }

        public decimal? Value { get; set; }

        /// <summary>
        /// This overload does not override object.Equals, so object.Equals and hashing collections
        /// still compare by reference; a null argument gives false.
        /// </summary>
        public bool Equals(CustomerOpportunityValueFilterValue valueFilterValue)
        {
            return valueFilterValue != null
                   && Equals(valueFilterValue.Value, Value)
                   && Equals(valueFilterValue.Operator, Operator);
        }
    }
}

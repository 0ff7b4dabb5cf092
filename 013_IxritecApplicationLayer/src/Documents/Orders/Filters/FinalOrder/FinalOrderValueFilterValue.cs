/*
 * Holds the comparison operator and the optional amount used by the order value filter.
 */
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Filters;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    public class FinalOrderValueFilterValue
    {
        [ParameterlessConstructor]
        internal FinalOrderValueFilterValue()
        {
        }

        public FilterSettingOperator Operator { get; set; }

        public decimal? Value { get; set; }

        /// <summary>
        /// Compares amount and operator with static object.Equals, so two null amounts count as
        /// equal, while a null argument returns false. This is an overload and does not override
        /// object.Equals.
        /// </summary>
        public bool Equals(FinalOrderValueFilterValue valueFilterValue)
        {
            if (valueFilterValue == null)
            {
                return false;
            }

            return Equals(valueFilterValue.Value, Value) && Equals(valueFilterValue.Operator, Operator);
        }
    }
}

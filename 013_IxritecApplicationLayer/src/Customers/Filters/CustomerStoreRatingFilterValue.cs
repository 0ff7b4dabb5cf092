/*
 * Mutable pair of comparison operator and optional rating held by CustomerStoreRatingFilter.
 */
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Filters;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerStoreRatingFilterValue
    {
        [ParameterlessConstructor]
        internal CustomerStoreRatingFilterValue()
        {
        }

        public FilterSettingOperator Operator { get; set; }

        public decimal? Rating { get; set; }

        /// <summary>
        /// Overloads rather than overrides object.Equals, so reference equality still applies
        /// elsewhere; a null argument yields false.
        /// </summary>
        public bool Equals(CustomerStoreRatingFilterValue filterValue)
        {
            return filterValue != null
                   && Equals(filterValue.Operator, Operator)
                   && Equals(filterValue.Rating, Rating);
        }
    }
}

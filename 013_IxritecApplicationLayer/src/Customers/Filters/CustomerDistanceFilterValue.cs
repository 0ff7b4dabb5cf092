/*
 * Holds the optional From and To distance bounds; Equals compares both by value, treats two nulls
 * as equal and returns false for a null argument.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    using Ixritec.ApplicationLayer.Core.Attributes;

    public class CustomerDistanceFilterValue
    {
        [ParameterlessConstructor]
        internal CustomerDistanceFilterValue()
        {
        }

        public decimal? From { get; set; }

        public decimal? To { get; set; }

        public bool Equals(CustomerDistanceFilterValue filterValue)
        {
            return filterValue != null && Equals(filterValue.To, this.To) && Equals(filterValue.From, this.From);
        }
    }
}

/*
 * Offers a single route option, RouteFilterType.My, which restricts customers to the current
 * user's route; null leaves the filter inactive. SetNewValue copies the saved RouteFilterType and
 * raises OnValueChanged only when it differs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerRouteFilter : CustomerOneFromManyFilter<RouteFilterType?>
    {
        internal CustomerRouteFilter()
            : base(CustomerFilterType.Route, new List<RouteFilterType?>()
            {
                RouteFilterType.My,
            }, GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => true;

        internal override void SetNewValue(SerializedCustomerFilterValue newValue)
        {
            if (!Equals(Value, newValue.RouteFilterType))
            {
                Value = newValue.RouteFilterType;
                OnValueChanged();
            }
        }

        private static Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, RouteFilterType? value)
        {
            // Only My adds a condition; any other value adds nothing, yet the base SetFilter still
            // reports the filter as applied.
            if (value.HasValue && value.HasValue && value == RouteFilterType.My)
            {
                filter.FilterCustomersFromUserRoute(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            }


            return Task.FromResult(0);
        }

        private static bool GetIsActive(RouteFilterType? value)
        {
            return value != null;
        }
    }
}

/*
 * Filters customers by territory, choosing one value from options supplied by the caller. The
 * options are the current user's primary territory, that territory with its subterritories, the
 * user's secondary territory, or a specific territory with its subterritories. SetNewValue
 * rebuilds the choice from a saved type and territory id. ExecuteSetFilter maps the type to the
 * matching builder call on CustomTaskScheduler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerTerritoryFilter : CustomerOneFromManyFilter<TerritoryFilterValue>
    {
        internal CustomerTerritoryFilter(IEnumerable<TerritoryFilterValue> availableValues)
            : base(CustomerFilterType.Territory, availableValues, GetIsActive, ExecuteSetFilter)
        {
        }

        /// <summary>
        /// Unlike the fixed-option filters, this reports no items when the supplied list is empty.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            // For a specific territory, a different saved territory id also counts as a change.
            if (Value == null ||
                value.TerritoryFilterType != Value.Type ||
                (Value.Type == TerritoryFilterType.Territory &&
                 !Equals(Value.Territory.BlTerritory.TerritoryInternalId, value.TerritoryInternalId)))
            {
                // Non-specific types are looked up in AvailableValues by type; if none matches,
                // Value becomes null and the filter inactive.
                if (value.TerritoryFilterType != TerritoryFilterType.Territory)
                {
                    Value = AvailableValues.FirstOrDefault(x => x.Type == value.TerritoryFilterType);
                }
                else
                {
                    // A specific territory is rebuilt from the saved item rather than taken from
                    // AvailableValues; without a saved item the filter becomes inactive.
                    Value = value.TerritoryItem != null
                        ? new TerritoryFilterValue(value.TerritoryItem, TerritoryFilterType.Territory)
                        : null;
                }
                // When Value was null the condition above always holds, so the event fires on
                // every call even if the saved setting also leads to null.
                OnValueChanged();
            }
        }

        private static async Task ExecuteSetFilter(CustomerCollectionFilterBuilder filterBuilder, TerritoryFilterValue territory)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // A type with no case here adds no condition, though the base SetFilter still
                // reports the filter as applied.
                switch (territory.Type)
                {
                    case TerritoryFilterType.My:
                        filterBuilder.FilterCustomersFromUsersPrimaryTerritory(
                            ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        break;

                    case TerritoryFilterType.MyAndSubterritories:
                        filterBuilder.FilterCustomersFromUsersTerritoryAndItsSubTerritories(
                            ApplicationSessionContext.Instance.CurrentUser.BlUser, false);
                        break;

                    case TerritoryFilterType.Alternate:
                        filterBuilder.FilterCustomersFromUsersSecondaryTerritory(
                            ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        break;

                    case TerritoryFilterType.Territory:
                        filterBuilder.FilterCustomersFromTerritoryAndItsSubTerritories(territory.Territory.BlTerritory);
                        break;
                }
            });
        }

        private static bool GetIsActive(TerritoryFilterValue territory)
        {
            return territory != null;
        }
    }
}

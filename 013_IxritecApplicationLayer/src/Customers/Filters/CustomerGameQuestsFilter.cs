/*
 * Filters customers by a three-state game quest choice: true, false or no choice. It passes the
 * two choices, the activity check and the filter delegate to the one-from-many base. The condition
 * itself is SQL returned by the gamification customer filter provider. That SQL reaches the
 * builder together with the parameters the provider collected.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Gamification;
    using Ixritec.ApplicationLayer.Gamification.Filters;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    public class CustomerGameQuestsFilter : CustomerOneFromManyFilter<bool?>
    {
        public CustomerGameQuestsFilter()
            : base(
                CustomerFilterType.GameQuests,
                new List<bool?> { true, false },
                GetIsActive,
                ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => true;

        internal override void SetNewValue(SerializedCustomerFilterValue newValue)
        {
            // object.Equals on bool? treats two nulls as equal, so the event is raised only for a
            // real change, including a change to or from null.
            if (!object.Equals(this.Value, newValue.GameQuests))
            {
                this.Value = newValue.GameQuests;
                OnValueChanged();
            }
        }

        /// <summary>
        /// Only called for an active value, so value.Value is not null here. The SQL is built for
        /// the customer id column and handed to the builder as a whole, with its parameters.
        /// </summary>
        private static async Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, bool? value)
        {
            CustomerFilterProvider customerFilterProvider = GamificationManager.Instance.CustomerFilterProvider;
            // The provider fills this list while it builds the SQL; it is copied to an array only
            // after the await, so all parameters are included.
            var filterParameters = new List<DbParameter>();
            string filterSql =
                await
                customerFilterProvider.GetFilterSqlAsync(
                    GameContext.CreateGameContextForCustomerFilter("Customer.CUS_ID"),
                    value.Value,
                    filterParameters);

            filter.FilterCustomersByGameQuests(filterSql, filterParameters.ToArray());
        }

        private static bool GetIsActive(bool? value)
        {
            // Null means no choice; false is a real filter value and counts as active.
            return value.HasValue;
        }
    }
}

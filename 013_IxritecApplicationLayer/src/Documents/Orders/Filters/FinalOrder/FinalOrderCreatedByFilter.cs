/*
 * Restricts final orders to those created by the selected users. The static SetFilter is handed to
 * the many-from-many base, which calls it only with a non-null builder and a non-empty selection;
 * it maps each selected user to its business-layer user and passes them to the builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    /// <summary>
    /// FinalOrderCreatedByFilter
    /// </summary>
    public class FinalOrderCreatedByFilter : FinalOrderManyFromManyFilter<User>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="availableValues">available Values</param>
        public FinalOrderCreatedByFilter(IEnumerable<User> availableValues)
            : base(FinalOrderFilterType.CreatedBy, availableValues, SetFilter)
        {
        }

        /// <summary>
        /// HasAvailableItems
        /// </summary>
        internal override bool HasAvailableItems
        {
            // Checks the offered users, not the selected ones; an empty source gives false.
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Filter FinalOrders CreatedBy Users
        /// </summary>
        /// <param name="filter">filter</param>
        /// <param name="value">value</param>
        /// <returns>Task</returns>
        private static Task SetFilter(FinalOrderCollectionFilterBuilder filter, IEnumerable<User> value)
        {
            filter.FilterFinalOrdersCreatedByUsers(value.Select(x => x.BlUser));
            // The work is synchronous, so a completed task is returned.
            return Task.FromResult(0);
        }
    }
}

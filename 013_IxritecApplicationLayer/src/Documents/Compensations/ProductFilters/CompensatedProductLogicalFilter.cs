/*
 * Turns an on/off condition into a single-choice filter over the values true and false. The
 * three-argument setter from a subclass is wrapped in a closure that captures customer and sales
 * team, so the base can call it with only the builder and the value.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public abstract class CompensatedProductLogicalFilter : CompensatedProductOneFromManyFilter<bool>
    {
        internal CompensatedProductLogicalFilter(CompensatedProductFilterType filterType,
            Customer customer, SalesTeam salesTeam,
            Func<ProductCollectionFilterBuilder, Customer, SalesTeam, System.Threading.Tasks.Task> executeSetFilter)
            : base(filterType, new List<bool>() { true, false}, GetIsActive, (filter, value) =>
            {
                return executeSetFilter(filter, customer, salesTeam);
            })
        {
            
        }

        /// <summary>
        /// The value is its own active flag. ClearValue sets default(bool), which is false and
        /// switches the filter off.
        /// </summary>
        private static bool GetIsActive(bool value)
        {
            return value;
        }
    }
}

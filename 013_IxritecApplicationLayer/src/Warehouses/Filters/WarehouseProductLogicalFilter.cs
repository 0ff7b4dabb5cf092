/*
 * Yes/no filter whose value is a nullable bool chosen from the fixed choices true and false, with
 * null meaning unset.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public class WarehouseProductLogicalFilter : WarehouseProductOneFromManyFilter<bool?>
    {
        internal WarehouseProductLogicalFilter(WarehouseProductFilterType filterType, Func<ProductCollectionFilterBuilder, bool?, Task> executeSetFilter)
            : base(filterType,
            new List<bool?>
            {
                true,
                false
            },
            GetIsActive,
            executeSetFilter)
        { }

        private static bool GetIsActive(bool? b)
        {
            // ClearValue sets default(bool?), which is null, so a cleared filter reports inactive.
            return b.HasValue;
        }
    }
}

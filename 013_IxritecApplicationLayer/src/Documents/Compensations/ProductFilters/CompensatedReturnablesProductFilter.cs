/*
 * Single-choice filter for returnable products with two fixed options: products that have
 * returnables, or returnables only. A null value means no choice. When a value is set, SetFilter
 * awaits ExecuteSetFilter, which applies the matching builder call through CustomTaskScheduler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class
        CompensatedReturnablesProductFilter : CompensatedProductOneFromManyFilter<ReturnablesFilterItemType?>
    {
        internal CompensatedReturnablesProductFilter()
            : base(
                CompensatedProductFilterType.Returnables,
                GetAvailableValues(),
                GetIsActive,
                ExecuteSetFilter)
        {
        }

        public override CompensatedProductFilterType Type
        {
            get { return CompensatedProductFilterType.Returnables; }
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        private static async Task ExecuteSetFilter(ProductCollectionFilterBuilder productCollectionFilterBuilder,
            ReturnablesFilterItemType? returnablesFilterItemType)
        {
            // The builder call runs inside the delegate passed to CustomTaskScheduler.Schedule.
            // This method completes only after that scheduled work has been awaited.
            await CustomTaskScheduler.Schedule(() =>
            {
                // Null never reaches here through SetFilter, because GetIsActive rejects it. Any
                // enum value outside these two cases leaves the builder unchanged.
                switch (returnablesFilterItemType)
                {
                    case ReturnablesFilterItemType.ProductsWithReturnables:
                        productCollectionFilterBuilder.FilterProductsWithReturnables();
                        break;
                    case ReturnablesFilterItemType.ReturnablesOnly:
                        productCollectionFilterBuilder.FilterOnlyReturnables();
                        break;
                }
            });
        }

        /// <summary>
        /// This is a fixed two-item list, so HasAvailableItems is always true.
        /// </summary>
        private static IEnumerable<ReturnablesFilterItemType?> GetAvailableValues()
        {
            return new List<ReturnablesFilterItemType?>()
            {
                ReturnablesFilterItemType.ProductsWithReturnables,
                ReturnablesFilterItemType.ReturnablesOnly
            };
        }

        private static bool GetIsActive(ReturnablesFilterItemType? returnablesFilterItemType)
        {
            return returnablesFilterItemType != null;
        }
    }
}

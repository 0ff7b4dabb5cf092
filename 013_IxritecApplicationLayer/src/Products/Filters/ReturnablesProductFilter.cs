/*
 * A single-choice filter on returnables with two choices: products with returnables, and
 * returnables only. A null value means no choice and is inactive. The chosen case is written into
 * the builder inside an action scheduled through CustomTaskScheduler and awaited before SetFilter
 * reports success.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public class ReturnablesProductFilter : ProductOneFromManyFilter<ReturnablesFilterItemType?> {
        #region constructors
        internal ReturnablesProductFilter()
            : base(ProductFilterType.Returnables, GetAvailableValues(), GetIsActive, ExecuteSetFilter) {
        }
        #endregion
        #region properties
        internal override bool HasAvailableItems => AvailableValues.Any();
        #endregion
        #region methods
        private static async Task ExecuteSetFilter(ProductCollectionFilterBuilder filterBuilder, ReturnablesFilterItemType? returnablesFilterItemType) {
            await CustomTaskScheduler.Schedule(() => {
                // The base calls this only for active, and therefore non-null, values; the
                // HasValue check keeps a direct call with null away from the builder.
                if (returnablesFilterItemType.HasValue) {
                    // Any value other than the two listed cases falls through the switch and adds
                    // nothing.
                    switch (returnablesFilterItemType) {
                        case ReturnablesFilterItemType.ProductsWithReturnables:
                            filterBuilder.FilterProductsWithReturnables();
                            break;
                        case ReturnablesFilterItemType.ReturnablesOnly:
                            filterBuilder.FilterOnlyReturnables();
                            break;
                    }
                }

            });
        }
        private static IEnumerable<ReturnablesFilterItemType?> GetAvailableValues() {
            // null is not among the choices; it appears only as the unset or cleared Value.
            return new List<ReturnablesFilterItemType?> { ReturnablesFilterItemType.ProductsWithReturnables, ReturnablesFilterItemType.ReturnablesOnly };
        }
        private static bool GetIsActive(ReturnablesFilterItemType? returnablesFilterItemType) {
            return returnablesFilterItemType != null;
        }
        #endregion
    }
}

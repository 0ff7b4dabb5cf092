/*
 * Translates KPI types to and from the text stored in the database, in both directions from one
 * static table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.StoreRatings
{
    internal class KeyPerformanceIndicatorTypeToDbValueConverter
    {
        private static readonly Dictionary<KeyPerformanceIndicatorType, string> Items =
            new Dictionary<KeyPerformanceIndicatorType, string>
            {
                { KeyPerformanceIndicatorType.DistributionOfProducts, "Distribution" },
                { KeyPerformanceIndicatorType.OutOfStock, "OutOfStock" },
                { KeyPerformanceIndicatorType.ProductFacings, "Facings" },
                { KeyPerformanceIndicatorType.ShareOfShelf, "ShareOfShelf" },
                { KeyPerformanceIndicatorType.DistributionOfPowerProducts, "PowerProductsPresentOnShelf" },
                { KeyPerformanceIndicatorType.SecondaryLocations, "Locations" }
            };

        /// <summary>
        /// A type without an entry, such as Custom, makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        internal string Convert(KeyPerformanceIndicatorType type)
        {
            return Items[type];
        }

        internal KeyPerformanceIndicatorType? Convert(string type)
        {
            // Matching ignores case, so "facings" maps to ProductFacings; when nothing matches,
            // FirstOrDefault yields a default pair whose Value is null, which becomes a null
            // result.
            var item = Items.FirstOrDefault(x => string.Compare(type, x.Value, StringComparison.OrdinalIgnoreCase) == 0);
            return item.Value != null ? (KeyPerformanceIndicatorType?)item.Key : null;
        }
    }
}

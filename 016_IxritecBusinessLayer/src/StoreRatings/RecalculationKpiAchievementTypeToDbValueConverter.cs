/*
 * Maps each recalculation type for KPI achievement to its database text and back, using one static
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.StoreRatings
{
    internal class RecalculationKpiAchievementTypeToDbValueConverter
    {
        private const string Binary = "Binary";
        private const string GraduallyDecline = "GraduallyDecline";
        private const string DefineLevels = "DefineLevels";

        /// <summary>
        /// Items holds the only three values this converter recognises in either direction.
        /// </summary>
        private static readonly Dictionary<RecalculationKpiAchievementType, string> Items =
            new Dictionary<RecalculationKpiAchievementType, string>
            {
                { RecalculationKpiAchievementType.Binary, "Binary" },
                { RecalculationKpiAchievementType.GraduallyDecline, "GraduallyDecline" },
                { RecalculationKpiAchievementType.DefineLevels, "DefineLevels" }
            };

        /// <summary>
        /// Throws KeyNotFoundException for a type missing from Items.
        /// </summary>
        internal string Convert(RecalculationKpiAchievementType type)
        {
            return RecalculationKpiAchievementTypeToDbValueConverter.Items[type];
        }

        internal RecalculationKpiAchievementType? Convert(string type)
        {
            // Comparison ignores case, so "binary" gives Binary; an unmatched or null text leaves
            // a default pair with a null Value, so null is returned.
            var item = RecalculationKpiAchievementTypeToDbValueConverter.Items.FirstOrDefault(x => string.Compare(type, x.Value, StringComparison.OrdinalIgnoreCase) == 0);
            return item.Value != null ? (RecalculationKpiAchievementType?)item.Key : null;
        }
    }
}

/*
 * Maps each over-achievement recalculation type to its database text and back, using one static
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.StoreRatings
{
    internal class RecalculationKpiOverAchievementTypeToDbValueConverter
    {
        private const string NotAllowed = "NotAllowed";
        private const string GraduallyDecline = "GraduallyDecline";
        private const string DefineLevels = "DefineLevels";

        /// <summary>
        /// Only these three pairs are recognised in either direction.
        /// </summary>
        private static readonly Dictionary<RecalculationKpiOverAchievementType, string> Items =
            new Dictionary<RecalculationKpiOverAchievementType, string>
            {
                { RecalculationKpiOverAchievementType.NotAllowed, "NotAllowed" },
                { RecalculationKpiOverAchievementType.GraduallyDecline, "GraduallyDecline" },
                { RecalculationKpiOverAchievementType.DefineLevels, "DefineLevels" }
            };

        internal string Convert(RecalculationKpiOverAchievementType type)
        {
            // Throws KeyNotFoundException for a type missing from Items.
            return RecalculationKpiOverAchievementTypeToDbValueConverter.Items[type];
        }

        internal RecalculationKpiOverAchievementType? Convert(string type)
        {
            // Comparison ignores case, so "notallowed" gives NotAllowed; when no value matches,
            // the default pair has a null Value and null is returned.
            var item = RecalculationKpiOverAchievementTypeToDbValueConverter.Items.FirstOrDefault(x => string.Compare(type, x.Value, StringComparison.OrdinalIgnoreCase) == 0);
            return item.Value != null ? (RecalculationKpiOverAchievementType?)item.Key : null;
        }
    }
}

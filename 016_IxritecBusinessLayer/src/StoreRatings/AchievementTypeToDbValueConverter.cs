/*
 * Maps each AchievementType to the text stored in the database and back. One static dictionary
 * serves both directions, so the two conversions always agree.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.StoreRatings
{
    internal class AchievementTypeToDbValueConverter
    {
        internal string Convert(AchievementType type)
        {
            // Throws KeyNotFoundException for any enum value that is not in Items.
            return Items[type];
        }
        internal AchievementType? Convert(string type)
        {
            var result = Items.FirstOrDefault(x => string.Compare(type, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0);
            // If nothing matches, FirstOrDefault returns a default pair whose Value is null, and
            // that becomes a null result. Matching ignores case, so "absolute" gives Absolute.
            return result.Value == null ? (AchievementType?)null : result.Key;
        }
        private const string Percentage = "Percentage";
        private const string Absolute = "Absolute";
        private static readonly Dictionary<AchievementType, string> Items = new Dictionary<AchievementType, string>
        {
            {AchievementType.Percentage, Percentage},
            {AchievementType.Absolute, Absolute},
        };
    }
}

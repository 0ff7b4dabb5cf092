/*
 * Translates recommendation form row actions to and from the text stored in the database, using
 * one two-entry table for both directions. Unmapped values throw: the indexer raises
 * KeyNotFoundException and First raises InvalidOperationException.
 */
using System.Collections.Generic;
using System.Linq;


namespace Ixritec.BusinessLayer.Recommendations
{
    internal class RecommendationFormRowActionToDbValueConverter
    {
        private static readonly Dictionary<RecommendationFormRowAction, string> Items = new Dictionary<RecommendationFormRowAction, string>
            {
                {RecommendationFormRowAction.Addressed, "SetAsAddressed"},
                {RecommendationFormRowAction.Successful, "SetAsSuccessful"},
            };

        internal string Convert(RecommendationFormRowAction action)
        {
            return Items[action];
        }

        /// <summary>
        /// Matching ignores case, so setasaddressed maps to Addressed.
        /// </summary>
        internal RecommendationFormRowAction Convert(string action)
        {
            return Items.First(x => string.Compare(action, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}

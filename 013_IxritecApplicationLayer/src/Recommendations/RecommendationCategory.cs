/*
 * Wraps a business-layer recommendation category and defines equality on its name and internal id,
 * so that separate wrappers of one category compare equal.
 */
using Ixritec.BusinessLayer.Recommendations;

namespace Ixritec.ApplicationLayer.Recommendations
{

    public class RecommendationCategory
    {

        private readonly Ixritec.BusinessLayer.Recommendations.RecommendationCategory _recommendationCategory;

        internal RecommendationCategory(Ixritec.BusinessLayer.Recommendations.RecommendationCategory recommendationCategory)
        {
            _recommendationCategory = recommendationCategory;
        }

        public string Name => _recommendationCategory.Name;

        internal int InternalId => _recommendationCategory.RecommendationCategoryInternalId;

        public override bool Equals(object obj)
        {
            var other = obj as RecommendationCategory;
            if (other == null)
                return false;
            // Both the name and the internal id must match; string.Equals here is an ordinal,
            // case-sensitive comparison.
            return other.Name.Equals(Name) && other.InternalId.Equals(InternalId);
        }

        public override int GetHashCode()
        {
            // Every instance returns the same hash, which stays consistent with Equals; hashed
            // collections then rely on Equals alone to tell categories apart.
            return 0;
        }

    }

}

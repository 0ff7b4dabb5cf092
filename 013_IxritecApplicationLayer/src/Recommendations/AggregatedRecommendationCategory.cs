using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Recommendations
{
  /// <summary>
  /// Group of recommendations by category.
  /// </summary>
  public class AggregatedRecommendationCategory
  {
    /// <summary>
    /// Constructor for <see cref="AggregatedRecommendationCategory"/>.
    /// </summary>
    public AggregatedRecommendationCategory(
      RecommendationCategory category,
      List<Recommendation> recommendations)
    {
      Category = category;
      Recommendations = recommendations;

      // Both totals are set once here. Changing Recommendations later does not update them, though
      // the setters allow them to be overwritten. An empty list gives 0 for both and false for the
      // flag.
      AggregatedValue = recommendations.Sum(x => x.Value);
      AggregatedHighPriorityValue = Recommendations
        .Where(x => x.IsHighPriority)
        .Sum(x => x.Value);

      HasHighPriorityRecommendation = recommendations.Any(x => x.IsHighPriority);
    }

    /// <summary>
    /// Recommendations category.
    /// </summary>
    public RecommendationCategory Category { get; }

    /// <summary>
    /// List of aggregated recommendations.
    /// </summary>
    public List<Recommendation> Recommendations { get; }

    /// <summary>
    /// Aggregated value of recommendations.
    /// </summary>
    public decimal AggregatedValue { get; set; }

    /// <summary>
    /// Aggregated value of high priority recommendations.
    /// </summary>
    public decimal AggregatedHighPriorityValue { get; set; }

    /// <summary>
    /// Indicates whether there are high priority recommendations.
    /// </summary>
    public bool HasHighPriorityRecommendation { get; }
  }
}

/*
 * Builds the recommendation lists shown for one customer. The business recommendation collection
 * is fetched lazily for the session's current user and then cached for the presenter's lifetime.
 * Each collection request reloads it with a filter that keeps only recommendations that are not
 * completed, and wraps each item. The aggregated view takes that list, groups it by category,
 * collects uncategorised recommendations separately, and returns the groups sorted by aggregated
 * value.
 */
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Recommendations;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Recommendations
{

    public class RecommendationPresenter
    {

        private readonly Customer _customer;
        /// <summary>
        /// Null until RecommendationCollection is first read.
        /// </summary>
        private BusinessLayer.Recommendations.RecommendationCollection _recommendationCollection;

        internal RecommendationPresenter(Customer customer)
        {
            _customer = customer;
        }

        private BusinessLayer.Recommendations.RecommendationCollection RecommendationCollection
        {
            get
            {
                if (_recommendationCollection == null)
                    _recommendationCollection = _customer.BlCustomer.GetRecommendations(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                return _recommendationCollection;
            }
        }

        public async Task<CollectionPresenter<Recommendation>> GetRecommendationCollectionAsync()
        {
            var recommendationList = new List<Recommendation>();
            await CustomTaskScheduler.Schedule(() =>
            {
                RecommendationCollectionFilterBuilder filter = new RecommendationCollectionFilterBuilder();
                filter.FilterOnlyNotCompletedRecommendations();

                // Loading runs on the cached collection on every call, inside the scheduled
                // delegate, so the not-completed filter applies to each result.
                RecommendationCollection.LoadItems(filter);

                foreach (BusinessLayer.Recommendations.Recommendation recommendation in RecommendationCollection)
                {
                    recommendationList.Add(new Recommendation(recommendation));
                }
            });
            return new CollectionPresenter<Recommendation>(recommendationList);
        }

        public async Task<CollectionPresenter<AggregatedRecommendationCategory>> GetAggregatedRecommendationCategoryCollectionAsync()
        {
            CollectionPresenter<Recommendation> recommendations = await GetRecommendationCollectionAsync();

            var groupedRecommendations = new Dictionary<RecommendationCategory, List<Recommendation>>();
            var recommendationsWithoutCategory = new List<Recommendation>();

            foreach (var recommendation in recommendations)
            {
                // Categories are awaited one recommendation at a time, each in its own scheduled
                // call.
                var category = await recommendation.GetRecommendationCategoryAsync();
                if (category != null)
                {
                    // Each recommendation yields a new category wrapper, so this lookup depends on
                    // RecommendationCategory.Equals: two wrappers with the same name and id share
                    // one group.
                    if (!groupedRecommendations.ContainsKey(category))
                    {
                        groupedRecommendations.Add(category, new List<Recommendation> { recommendation });
                    }
                    else
                    {
                        groupedRecommendations[category].Add(recommendation);
                    }
                }
                else
                {
                    recommendationsWithoutCategory.Add(recommendation);
                }
            }

            var aggregates = new List<AggregatedRecommendationCategory>();
            foreach (var groupedRecommendation in groupedRecommendations)
            {
                aggregates.Add(new AggregatedRecommendationCategory(groupedRecommendation.Key, groupedRecommendation.Value));
            }

            if (recommendationsWithoutCategory.Any())
            {
                // Uncategorised recommendations form a single aggregate with a null category,
                // added only when there is at least one. For example, two recommendations in
                // category X and one without a category give two aggregates before sorting: X with
                // two items, and the null group with one.
                aggregates.Add(new AggregatedRecommendationCategory(null, recommendationsWithoutCategory));
            }

            // Ordering recommendation categories in descending order
            return new CollectionPresenter<AggregatedRecommendationCategory>(aggregates.OrderByDescending(x => x.AggregatedValue).ToList());
        }

    }

}

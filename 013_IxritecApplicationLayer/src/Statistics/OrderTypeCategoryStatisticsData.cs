/*
 * Bundles per-order-type category statistics with the overall category statistics. Each list is
 * wrapped in a CollectionPresenter once, at construction, so the getters keep returning those same
 * two presenter objects.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class OrderTypeCategoryStatisticsData
    {
        public OrderTypeCategoryStatisticsData(List<OrderTypeStatisticsData<OrderProductCategoryStatistics>> orderTypeStatics, List<OrderProductCategoryStatistics> categoryStatistics)
        {
            OrderTypeStatics = new CollectionPresenter<OrderTypeStatisticsData<OrderProductCategoryStatistics>>(orderTypeStatics);
            CategoryStatics = new CollectionPresenter<OrderProductCategoryStatistics>(categoryStatistics);
        }

        public CollectionPresenter<OrderTypeStatisticsData<OrderProductCategoryStatistics>> OrderTypeStatics { get; }

        public CollectionPresenter<OrderProductCategoryStatistics> CategoryStatics { get; }
    }
}

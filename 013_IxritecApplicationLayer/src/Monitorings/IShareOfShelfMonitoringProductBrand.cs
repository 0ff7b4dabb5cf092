/*
 * A product brand node in a share-of-shelf monitoring tree. It gives nullable current and
 * historical answers and a non-nullable trend against a historical answer. It also loads its child
 * brands and counts the products in its subtree.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public interface IShareOfShelfMonitoringProductBrand
    {
        int ProductBrandInternalId { get; }

        string Name { get; }


        bool EqualsProductBrand(IShareOfShelfMonitoringProductBrand productBrand);

        Task<decimal?> GetAnswerAsync();

        Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer);

        Task<CollectionPresenter<IShareOfShelfMonitoringProductBrand>> GetChildrenAsync();

        Task<int> GetProductCountOfSubtreeAsync();

        Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer);
    }
}

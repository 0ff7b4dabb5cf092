/*
 * A codelist item in share-of-shelf monitoring. It has the same answer, historical answer, trend
 * and subtree count members as the brand interface, but no way to load children.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public interface IShareOfShelfMonitoringProductCodelist
    {
        int CodelistItemInternalId { get; }

        string Name { get; }


        bool EqualsProductCodelist(IShareOfShelfMonitoringProductCodelist productCodelist);

        Task<decimal?> GetAnswerAsync();

        Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer);

        Task<int> GetProductCountOfSubtreeAsync();

        Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer);
    }
}

/*
 * Abstract base for decimal-valued static monitoring columns, where each subclass reports its
 * column type and derives a nullable decimal from a product and its historical answers.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    public abstract class DecimalStaticColumn : DecimalMonitoringQuestion
    {
        internal DecimalStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId) { }

        public abstract MonitoringStaticColumnType StaticColumnType { get; }
        internal abstract decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy);
    }
}

/*
 * Abstract base for integer-valued static monitoring columns, where each subclass reports its
 * column type and derives a nullable integer from a product and its historical answers.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal abstract  class IntegerStaticColumn : IntegerMonitoringQuestion
    {
        internal IntegerStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId) { }

        internal abstract MonitoringStaticColumnType StaticColumnType { get; }
        internal abstract int? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy);
    }
}

/*
 * Abstract base for date-valued static monitoring columns, where each subclass reports its column
 * type and derives a nullable date from a product and its historical answers.
 */
using System;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal abstract class DateStaticColumn : DateMonitoringQuestion
    {
        internal DateStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId) { }

        internal abstract MonitoringStaticColumnType StaticColumnType { get; }
        internal abstract DateTime? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy);
    }
}

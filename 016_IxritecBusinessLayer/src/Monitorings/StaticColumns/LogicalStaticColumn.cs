/*
 * Abstract base for static monitoring columns whose per-product answer is a nullable boolean. Each
 * subclass names its column type and computes the value from a product and a historical answer
 * proxy.
 */
using System.Data.SqlClient;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal abstract class LogicalStaticColumn : LogicalMonitoringQuestion
    {
        #region Public properties

        internal abstract MonitoringStaticColumnType StaticColumnType { get; }

        #endregion

        #region Constructors

        internal LogicalStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Null is a permitted result alongside true and false.
        /// </summary>
        internal abstract bool? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy);

        #endregion
    }
}

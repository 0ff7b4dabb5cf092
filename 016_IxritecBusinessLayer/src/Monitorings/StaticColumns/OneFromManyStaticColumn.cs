/*
 * Abstract base for static monitoring columns that answer with one option chosen from a fixed set.
 * Each subclass identifies its column type and derives that option from a product and the
 * historical answer proxy it is given.
 */
using System.Data.SqlClient;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal abstract class OneFromManyStaticColumn: OneFromManyMonitoringQuestion
    {
        #region Public properties

        internal abstract MonitoringStaticColumnType StaticColumnType { get; }

        #endregion

        #region Constructors

        internal OneFromManyStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        #endregion

        #region Private methods

        internal abstract OneFromManyMonitoringQuestionOption GetValue(Product product,
            HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy);
        
        #endregion
    }
}

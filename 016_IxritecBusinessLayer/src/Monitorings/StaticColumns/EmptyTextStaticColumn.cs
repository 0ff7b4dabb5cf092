using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    /// <summary>
    /// Added as final solution to have an empty field with correct alias in case there is no valid static column for this specific case of products
    /// </summary>
    internal class EmptyTextStaticColumn : TextStaticColumn
    {
        /// <summary>
        /// Every row gets the same null key, so this column never changes the order set by other
        /// keys.
        /// </summary>
        private const string SortingStatement = "null";

        internal EmptyTextStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId) { }


        public override MonitoringStaticColumnType StaticColumnType
        {
            get
            {
                return MonitoringStaticColumnType.PLU;
            }
        }

        internal override string GetSortingField()
        {
            return SortingStatement;
        }

        /// <summary>
        /// No value for any product; only the column's slot is filled.
        /// </summary>
        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            return null;
        }
    }

}

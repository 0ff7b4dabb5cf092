/*
 * Supplies a monitoring column whose value is fixed per definition row rather than read from each
 * product. The value comes from the column's IntParam, and the matching SQL sort expression reads
 * MTDR_InitParam for the same definition row. @monitoringIdForSorting stays a parameter that the
 * query executing the sort must bind.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ConstantStaticColumn : TextStaticColumn
    {
        private const string MonitoringDefinitionRowId = "%monitoringDefinitionRowId%";
        private const string SortingStatement = @"
         (select MonitoringDefRow.MTDR_InitParam 
            from MonitoringDefRow 
             where MonitoringDefRow.MTD_ID =@monitoringIdForSorting
                 and MonitoringDefRow.MTDR_ID =" + MonitoringDefinitionRowId + ")";

        /// <summary>
        /// Produces two comma-separated ORDER BY terms: a flag that is 1 when the row's InitParam
        /// is null and 0 otherwise, so null rows group together, then the InitParam value itself.
        /// </summary>
        private const string SortingStatementForInitParam = @"
         (case when(
         (select MonitoringDefRow.MTDR_InitParam 
            from MonitoringDefRow 
             where MonitoringDefRow.MTD_ID =@monitoringIdForSorting
                 and MonitoringDefRow.MTDR_ID =" + MonitoringDefinitionRowId + @") is null) THEN 1 ELSE 0 END),
         (select MonitoringDefRow.MTDR_InitParam 
            from MonitoringDefRow 
             where MonitoringDefRow.MTD_ID =@monitoringIdForSorting
                 and MonitoringDefRow.MTDR_ID =" + MonitoringDefinitionRowId + ")";


        internal ConstantStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId) { }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get
            {
                return MonitoringStaticColumnType.Constant;
            }
        }

        internal override string GetSortingField()
        {
            // Both subqueries get the row id filled in, so with MonitoringQuestionInternalId 42
            // each reads "MTDR_ID =42".
            return SortingStatementForInitParam.Replace(MonitoringDefinitionRowId, this.MonitoringQuestionInternalId.ToString());
        }

        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Product and history are not consulted, so every product gets the same value.
            return this.IntParam;
        }
    }
}

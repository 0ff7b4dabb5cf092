/*
 * Defines the monitoring column for a product's fourth codelist value: GetValue takes it from the
 * loaded Product, and GetSortingField returns an SQL fragment that orders rows in the database by
 * that codelist's TParam text.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist4StaticColumn : TextStaticColumn
    {
        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist4ForSorting
                     and Codelist.CL_Key = Product.PRD_CL4)";

        private const string SortingStatementForCodelist4 = @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist4ForSorting
                     and Codelist.CL_Key = Product.PRD_CL4) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist4ForSorting
                     and Codelist.CL_Key = Product.PRD_CL4)";

        internal ProductCodelist4StaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId,
            monitoringRowId)
        {
        }

        public override MonitoringStaticColumnType StaticColumnType =>
            MonitoringStaticColumnType.ProductCodelist4;

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist4;
        }

        /// <summary>
        /// Null when the product has no codelist 4 value; the product must not be null, as it is
        /// dereferenced.
        /// </summary>
        internal override string GetValue(
            Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string valueStatus = null;

            if (product.Codelist4Value != null)
            {
                valueStatus = product.Codelist4Value.Value;
            }

            return valueStatus;
        }
    }
}

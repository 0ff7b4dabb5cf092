/*
 * Defines the monitoring column for a product's ninth codelist value: GetValue reads it from the
 * loaded Product, and GetSortingField hands back an SQL fragment letting the database order rows
 * by that codelist's TParam text.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist9StaticColumn : TextStaticColumn
    {
        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist9ForSorting
                     and Codelist.CL_Key = Product.PRD_CL9)";

        private const string SortingStatementForCodelist9 = @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist9ForSorting
                     and Codelist.CL_Key = Product.PRD_CL9) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist9ForSorting
                     and Codelist.CL_Key = Product.PRD_CL9)";

        internal ProductCodelist9StaticColumn(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.ProductCodelist9; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist9;
        }

        /// <summary>
        /// Returns null if the product has no codelist 9 value; product is dereferenced, so callers
        /// must not pass null.
        /// </summary>
        internal override string GetValue(
            Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string valueStatus = null;

            if (product.Codelist9Value != null)
            {
                valueStatus = product.Codelist9Value.Value;
            }

            return valueStatus;
        }

    }
}

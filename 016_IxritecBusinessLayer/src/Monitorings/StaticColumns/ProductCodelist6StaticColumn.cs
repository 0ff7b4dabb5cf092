/*
 * Defines the monitoring column for a product's sixth codelist value: GetValue reads it from the
 * loaded Product, and GetSortingField returns an SQL fragment so the database can sort rows by
 * that codelist's TParam text.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist6StaticColumn : TextStaticColumn
    {
        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist6ForSorting
                     and Codelist.CL_Key = Product.PRD_CL6)";

        private const string SortingStatementForCodelist6 = @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist6ForSorting
                     and Codelist.CL_Key = Product.PRD_CL6) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist6ForSorting
                     and Codelist.CL_Key = Product.PRD_CL6)";

        internal ProductCodelist6StaticColumn(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.ProductCodelist6; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist6;
        }

        /// <summary>
        /// Null when the product has no codelist 6 value; the product is dereferenced, so a null
        /// product is not allowed.
        /// </summary>
        internal override string GetValue(
            Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string valueStatus = null;

            if (product.Codelist6Value != null)
            {
                valueStatus = product.Codelist6Value.Value;
            }

            return valueStatus;
        }
    }
}

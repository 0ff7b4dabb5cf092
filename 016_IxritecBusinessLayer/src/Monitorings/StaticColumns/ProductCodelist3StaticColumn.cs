/*
 * Defines the monitoring column for a product's third codelist value: GetValue reads it from the
 * loaded Product, while GetSortingField supplies an SQL fragment so the database can order rows by
 * that codelist's TParam text.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist3StaticColumn: TextStaticColumn
    {
        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist3ForSorting
                     and Codelist.CL_Key = Product.PRD_CL3)";

        private const string SortingStatementForCodelist3 = @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist3ForSorting
                     and Codelist.CL_Key = Product.PRD_CL3) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist3ForSorting
                     and Codelist.CL_Key = Product.PRD_CL3)";

        internal ProductCodelist3StaticColumn(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.ProductCodelist3; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist3;
        }

        /// <summary>
        /// Yields null if the product carries no codelist 3 value; the product is dereferenced, so
        /// it must not be null.
        /// </summary>
        internal override string GetValue(
            Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string valueStatus = null;

            if (product.Codelist3Value != null)
            {
                valueStatus = product.Codelist3Value.Value;
            }

            return valueStatus;
        }

    }
}

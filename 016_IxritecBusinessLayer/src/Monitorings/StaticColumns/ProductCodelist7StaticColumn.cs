/*
 * Defines the monitoring column for a product's seventh codelist value: GetValue takes it from the
 * loaded Product, while GetSortingField supplies an SQL fragment for ordering rows in the database
 * by that codelist's TParam text.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist7StaticColumn : TextStaticColumn
    {
        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist7ForSorting
                     and Codelist.CL_Key = Product.PRD_CL7)";

        private const string SortingStatementForCodelist7 = @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist7ForSorting
                     and Codelist.CL_Key = Product.PRD_CL7) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist7ForSorting
                     and Codelist.CL_Key = Product.PRD_CL7)";

        internal ProductCodelist7StaticColumn(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.ProductCodelist7; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist7;
        }

        /// <summary>
        /// Returns null if the product has no codelist 7 value; product is dereferenced, so it must
        /// not be null.
        /// </summary>
        internal override string GetValue(
            Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string valueStatus = null;

            if (product.Codelist7Value != null)
            {
                valueStatus = product.Codelist7Value.Value;
            }

            return valueStatus;
        }

    }
}

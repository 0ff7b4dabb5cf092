/*
 * Defines the monitoring column for a product's fifth codelist value: GetValue reads it from the
 * loaded Product, and GetSortingField hands back an SQL fragment so that rows are ordered in the
 * database by that codelist's TParam text.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist5StaticColumn : TextStaticColumn
    {
        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist5ForSorting
                     and Codelist.CL_Key = Product.PRD_CL5)";

        private const string SortingStatementForCodelist5 = @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist5ForSorting
                     and Codelist.CL_Key = Product.PRD_CL5) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist5ForSorting
                     and Codelist.CL_Key = Product.PRD_CL5)";

        internal ProductCodelist5StaticColumn(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.ProductCodelist5; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist5;
        }

        /// <summary>
        /// Returns null if the product has no codelist 5 value; product is dereferenced and must
        /// not be null.
        /// </summary>
        internal override string GetValue(
            Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string valueStatus = null;

            if (product.Codelist5Value != null)
            {
                valueStatus = product.Codelist5Value.Value;
            }

            return valueStatus;
        }
    }
}

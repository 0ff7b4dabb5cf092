/*
 * Defines the monitoring column for a product's second codelist value: GetValue reads that value
 * from the loaded Product, and GetSortingField returns an SQL fragment that lets the database
 * order rows by the codelist's TParam text.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist2StaticColumn : TextStaticColumn
    {
        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist2ForSorting
                     and Codelist.CL_Key = Product.PRD_CL2)";

        private const string SortingStatementForCodelist2 = @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist2ForSorting
                     and Codelist.CL_Key = Product.PRD_CL2) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist2ForSorting
                     and Codelist.CL_Key = Product.PRD_CL2)";

        internal ProductCodelist2StaticColumn(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.ProductCodelist2; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist2;
        }

        /// <summary>
        /// Returns null when the product has no codelist 2 value; product itself is dereferenced,
        /// so callers must not pass null.
        /// </summary>
        internal override string GetValue(
            Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string valueStatus = null;

            if (product.Codelist2Value != null)
            {
                valueStatus = product.Codelist2Value.Value;
            }

            return valueStatus;
        }

    }
}

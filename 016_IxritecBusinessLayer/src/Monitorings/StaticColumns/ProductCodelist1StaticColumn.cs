/*
 * Static text column for a product's codelist 1 value. The displayed text is taken from the
 * product's loaded codelist entry; the sort order is computed in SQL by translating PRD_CL1
 * through the Codelist table.
 */
using System.Data.SqlClient;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist1StaticColumn : TextStaticColumn
    {
        #region Private constants

        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist1ForSorting
                     and Codelist.CL_Key = Product.PRD_CL1)";

        private const string SortingStatementForCodelist1 =
            @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist1ForSorting
                     and Codelist.CL_Key = Product.PRD_CL1) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist1ForSorting
                     and Codelist.CL_Key = Product.PRD_CL1)";
        #endregion

        #region Constructors

        internal ProductCodelist1StaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        #endregion

        #region Public properties

        public override MonitoringStaticColumnType StaticColumnType
        {
            get
            {
                return MonitoringStaticColumnType.ProductCodelist1;
            }
        }

        #endregion

        #region Private methods

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist1;
        }

        internal override string GetValue(Product product,
            HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Remains null when Codelist1Value is missing, so the caller receives null for
            // products without a codelist 1 entry.
            string value = null;

            if (product.Codelist1Value != null)
            {
                value = product.Codelist1Value.Value;
            }

            return value;
        }

        #endregion
    }
}

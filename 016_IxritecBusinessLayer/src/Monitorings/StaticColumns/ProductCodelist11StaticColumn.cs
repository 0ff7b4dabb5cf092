/*
 * Static text column for a product's codelist 11 value. It reads the product's loaded codelist
 * entry for display and supplies SQL that resolves PRD_CL11 to its CL_TParam for ordering.
 */
using System.Data.SqlClient;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist11StaticColumn : TextStaticColumn
    {
        #region Private constants

        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist11ForSorting
                     and Codelist.CL_Key = Product.PRD_CL11)";

        private const string SortingStatementForCodelist11 =
            @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist11ForSorting
                     and Codelist.CL_Key = Product.PRD_CL11) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist11ForSorting
                     and Codelist.CL_Key = Product.PRD_CL11)";
        #endregion

        #region Constructors

        internal ProductCodelist11StaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        #endregion

        #region Public properties

        public override MonitoringStaticColumnType StaticColumnType
        {
            get
            {
                return MonitoringStaticColumnType.ProductCodelist11;
            }
        }

        #endregion

        #region Private methods

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist11;
        }
        
        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Null is returned when the product carries no codelist 11 entry; otherwise the
            // entry's Value is returned.
            string value = null;

            if (product.Codelist11Value != null)
            {
                value = product.Codelist11Value.Value;
            }

            return value;
        }
        #endregion
    }
}

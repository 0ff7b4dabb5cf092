/*
 * Static text column for a product's codelist 10 value. In memory it reads the product's loaded
 * codelist entry; for sorting it supplies an SQL fragment that looks up that entry's CL_TParam in
 * the Codelist table.
 */
using System.Data.SqlClient;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist10StaticColumn : TextStaticColumn
    {
        #region Private constants

        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist10ForSorting
                     and Codelist.CL_Key = Product.PRD_CL10)";

        private const string SortingStatementForCodelist10 =
            @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist10ForSorting
                     and Codelist.CL_Key = Product.PRD_CL10) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist10ForSorting
                     and Codelist.CL_Key = Product.PRD_CL10)";
        #endregion

        #region Constructors

        internal ProductCodelist10StaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        #endregion

        #region Public properties

        public override MonitoringStaticColumnType StaticColumnType
        {
            get
            {
                return MonitoringStaticColumnType.ProductCodelist10;
            }
        }

        #endregion

        #region Private methods

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist10;
        }
        
        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Stays null when the product has no codelist 10 entry, so a missing entry yields null
            // instead of dereferencing a null object.
            string value = null;

            if (product.Codelist10Value != null)
            {
                value = product.Codelist10Value.Value;
            }

            return value;
        }
        #endregion
    }
}

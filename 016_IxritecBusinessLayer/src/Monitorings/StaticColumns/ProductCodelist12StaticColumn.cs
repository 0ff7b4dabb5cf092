/*
 * Static text column for a product's codelist 12 value. Display reads the entry already attached
 * to the product, while sorting relies on an SQL subquery against the Codelist table keyed by
 * PRD_CL12.
 */
using System.Data.SqlClient;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist12StaticColumn : TextStaticColumn
    {
        #region Private constants

        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist12ForSorting
                     and Codelist.CL_Key = Product.PRD_CL12)";

        private const string SortingStatementForCodelist12 =
            @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist12ForSorting
                     and Codelist.CL_Key = Product.PRD_CL12) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist12ForSorting
                     and Codelist.CL_Key = Product.PRD_CL12)";
        #endregion

        #region Constructors

        internal ProductCodelist12StaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        #endregion

        #region Public properties

        public override MonitoringStaticColumnType StaticColumnType
        {
            get
            {
                return MonitoringStaticColumnType.ProductCodelist12;
            }
        }

        #endregion

        #region Private methods

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist12;
        }

        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Defaults to null so a product without a codelist 12 entry produces null rather than
            // an exception.
            string value = null;

            if (product.Codelist12Value != null)
            {
                value = product.Codelist12Value.Value;
            }

            return value;
        }
        #endregion
    }
}

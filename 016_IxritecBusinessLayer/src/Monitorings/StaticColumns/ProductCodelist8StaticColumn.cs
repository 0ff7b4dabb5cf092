/*
 * Defines the monitoring column for a product's eighth codelist value: GetValue reads it from the
 * loaded Product, and GetSortingField returns an SQL fragment so that the database orders rows by
 * that codelist's TParam text.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ProductCodelist8StaticColumn : TextStaticColumn
    {
        private const string SortingStatement =
            @"
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist8ForSorting
                     and Codelist.CL_Key = Product.PRD_CL8)";

        private const string SortingStatementForCodelist8 = @"
      (case when(
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist8ForSorting
                     and Codelist.CL_Key = Product.PRD_CL8) is null) THEN 1 ELSE 0 END), 
       (select Codelist.CL_TParam from Codelist
                   where Codelist.CL_ID = @productCodelist8ForSorting
                     and Codelist.CL_Key = Product.PRD_CL8)";

        internal ProductCodelist8StaticColumn(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.ProductCodelist8; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForCodelist8;
        }

        /// <summary>
        /// Null when the product has no codelist 8 value; the product is dereferenced and must not
        /// be null.
        /// </summary>
        internal override string GetValue(
            Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string valueStatus = null;

            if (product.Codelist8Value != null)
            {
                valueStatus = product.Codelist8Value.Value;
            }

            return valueStatus;
        }
    }
}

/*
 * Static text column showing a product's PLU. The value comes straight from the product object,
 * while sorting is done in SQL by a fragment that separates products without a PLU from those with
 * one.
 */
using System.Data.SqlClient;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class PluStaticColumn : TextStaticColumn
    {
        #region Private constants

        /// <summary>
        /// The case key is 1 for a null PRD_PLU and 0 otherwise. In ascending order, a product with
        /// PLU 'A1' therefore comes before one with none, and ties are broken by the PLU itself.
        /// </summary>
        private const string SortingStatement =
            @"
      (case when(Product.PRD_PLU is null) THEN 1 ELSE 0 END), Product.PRD_PLU";
        #endregion

        #region Constructors

        internal PluStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        #endregion

        #region Public properties

        public override MonitoringStaticColumnType StaticColumnType
        {
            get
            {
                return MonitoringStaticColumnType.PLU;
            }
        }

        #endregion

        #region Private methods

        internal override string GetSortingField()
        {
            return SortingStatement;
        }

        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // No conversion is done, and a null PLU is returned as null.
            return product.PLU;
        }

        #endregion
    }
}

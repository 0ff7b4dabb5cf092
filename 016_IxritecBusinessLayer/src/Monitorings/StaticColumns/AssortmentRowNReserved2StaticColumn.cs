/*
 * Supplies a decimal monitoring column whose value is the NReserved2 field of the
 * TemporaryAssortmentProductRow that matches a product, the answer's customer and the monitoring
 * definition's sales team. GetSortingField hands out SQL ordering terms over that field, and
 * GetValue reads the field for a single product with its own parameterised query.
 */
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRowNReserved2StaticColumn : DecimalStaticColumn
    {
        /// <summary>
        /// The case expression yields 0 for a filled NReserved2 and 1 for null, so in ascending
        /// order nulls come last, and the second term orders the rest, e.g. 1.5, null, 0.2 sorts as
        /// 0.2, 1.5, null.
        /// </summary>
        private const string SortingStatement = @"
         (case when(TemporaryAssortmentProductRow.NReserved2 is null) THEN 1 ELSE 0 END), TemporaryAssortmentProductRow.NReserved2";

        private const string AssortmentowStatement = @"
         select TemporaryAssortmentProductRow.NReserved2 as Reserved
           from TemporaryAssortmentProductRow
          where TemporaryAssortmentProductRow.ProductId =  @productInternalId
            and TemporaryAssortmentProductRow.CustomerId = @customerInternalId
            and TemporaryAssortmentProductRow.SalesTeamId = @salesTeamInternalId";

        internal AssortmentRowNReserved2StaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }
        public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.AssortmentRowNReserved2;
        
        internal override string GetSortingField()
        {
            return SortingStatement;
        }


        internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            decimal? result = null;
            // Keys are the product, the answer's customer and the sales team of its monitoring
            // definition; the decimal is read only when a row comes back, otherwise null is
            // returned.
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentowStatement, true,
                new DbParameter[]
                {
                    new DbIntParameter("@productInternalId", product.ProductInternalId),
                    new DbIntParameter("@customerInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId),
                    new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId)
                }))
            {
                if (row != null) {
                    result = row.GetDecimalValue("Reserved");
                }
            }
            return result;
        }
    }
}

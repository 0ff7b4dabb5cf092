/*
 * Supplies an integer monitoring column whose value is the LReserved field of the
 * TemporaryAssortmentProductRow that matches a product, the answer's customer and the monitoring
 * definition's sales team. GetSortingField hands out SQL ordering terms over that field, and
 * GetValue reads the field for a single product with its own parameterised query.
 */
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRowLReservedStaticColumn : IntegerStaticColumn
    {
        /// <summary>
        /// The case expression yields 0 for a filled LReserved and 1 for null, so ascending order
        /// puts nulls last, and the second term then orders the filled values, e.g. 8, null, 3
        /// sorts as 3, 8, null.
        /// </summary>
        private const string SortingStatement = @"
         (case when(TemporaryAssortmentProductRow.LReserved is null) THEN 1 ELSE 0 END), TemporaryAssortmentProductRow.LReserved";

        private const string AssortmentowStatement = @"
         select TemporaryAssortmentProductRow.LReserved as Reserved
           from TemporaryAssortmentProductRow
          where TemporaryAssortmentProductRow.ProductId =  @productInternalId
            and TemporaryAssortmentProductRow.CustomerId = @customerInternalId
            and TemporaryAssortmentProductRow.SalesTeamId = @salesTeamInternalId";

        internal AssortmentRowLReservedStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }
        internal override MonitoringStaticColumnType StaticColumnType =>
            MonitoringStaticColumnType.AssortmentRowLReserved;
        
        internal override string GetSortingField()
        {
            return SortingStatement;
        }

        internal override int? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            int? result = null;
            // The three keys come from the product, the answer's customer and the sales team of
            // the answer's monitoring definition; a missing assortment row leaves the result null.
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentowStatement, true,
                new DbParameter[]
                {
                    new DbIntParameter("@productInternalId", product.ProductInternalId),
                    new DbIntParameter("@customerInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId),
                    new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId)
                }))
            {
                if (row != null) {
                    result = row.GetIntValue("Reserved");
                }
            }
            return result;
        }
    }
}

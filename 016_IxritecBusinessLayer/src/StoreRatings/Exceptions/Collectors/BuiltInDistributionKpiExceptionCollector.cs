/*
 * Finds the customer's non-competitive products whose latest distribution monitoring answers are
 * all '0' and returns them as a product kpi exception. CollectKpiException fills the
 * product-category placeholder in the SQL constant, runs the query through the inherited Database
 * with the customer taken from the StoreRating set by the base constructor, and wraps each
 * returned id in a Product. The result is null when no product qualifies.
 */
namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    using System.Collections.Generic;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Products;

    /// <summary>
    /// Collects products as kpi exception (distribution)
    /// </summary>
    internal class BuiltInDistributionKpiExceptionCollector : BuiltInKpiExceptionCollector
    {
        /// <summary>
        /// sql statement that retrieves all distribution exception products for given customer with prod category used
        /// </summary>
        private const string AllMonitoringExceptionProductsForAnsTypeStatement = @"
         select ProductId
           from (select max(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer)) as result,
                        MonitoringAnsRow.PRD_ID as ProductId  
           from MonitoringDef
               join MonitoringDefRow
                 on MonitoringDefRow.MTD_ID = MonitoringDef.MTD_ID
                and MonitoringDefRow.MTDR_AnsType = @questionDataType
               join MonitoringAns
                 on MonitoringAns.MTA_ID = (select LastMonitoringAns.MTA_ID
                                              from MonitoringAns as LastMonitoringAns
                                                  join MonitoringAnsRow
                                                    on MonitoringAnsRow.MTA_ID = LastMonitoringAns.MTA_ID
                                                   and MonitoringAnsRow.MTDR_ID = MonitoringDefRow.MTDR_ID  
                                             where LastMonitoringAns.MTD_ID = MonitoringDef.MTD_ID
                                               and LastMonitoringAns.CUS_ID = @customerId
                                                order by LastMonitoringAns.MTA_DateTime desc) 
               join MonitoringAnsRow
                 on MonitoringAnsRow.MTA_ID = MonitoringAns.MTA_ID
                and MonitoringAnsRow.MTDR_ID = MonitoringDefRow.MTDR_ID
               join Product
                 on Product.PRD_ID = MonitoringAnsRow.PRD_ID
                and ((Product.PRD_Flags & @flagCompetetive) = 0) 
          %productCategoryStatementMacro% group by MonitoringAnsRow.PRD_ID)
          where result = '0'";

        /// <summary>
        /// Initializes a new instance of the <see cref="BuiltInDistributionKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="storeRating">store rating for which exceptions will be collected</param>
        internal BuiltInDistributionKpiExceptionCollector(StoreRating storeRating)
            : base(storeRating)
        {
        }

        /// <summary>
        /// Collects the kpi exception based on store rating data
        /// </summary>
        /// <param name="productCategoryId">prod category id used within kpi (may be null)</param>
        /// <returns>
        /// exception data
        /// </returns>
        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            // Stays empty when the query yields no rows, which makes the method return null below.
            var exceptionProducts = new List<Product>();
            // For each monitoring definition row of the distribution answer type, the subquery
            // picks the customer's answer that holds a row for it, ordering by MTA_DateTime newest
            // first. Per product the highest value of the answer (or the automatic answer when the
            // answer is null) is taken, and only products whose highest value is '0' are kept, so
            // answers '0' and '1' give '1' and drop the product. Competitive-flag products are
            // excluded. A category id turns the placeholder into a join keeping categories whose
            // PRC_IDPath starts with that category's path. With a null id the placeholder is
            // removed but prodCategoryId is still bound, as null.
            using (var exceptionProductsDbReader = this.Database.ExecuteQuery(
                BuiltInDistributionKpiExceptionCollector.AllMonitoringExceptionProductsForAnsTypeStatement.Replace(
                    "%productCategoryStatementMacro%",
                    productCategoryId != null
                        ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                        : string.Empty),
                true,
                new DbIntParameter(
                    "questionDataType",
                    (int)Monitorings.MonitoringQuestionDataType.Distribution),
                new DbIntParameter("customerId", this.StoreRating.Customer.CustomerInternalId),
                new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                new DbIntParameter("prodCategoryId", productCategoryId)))
            {
                foreach (var exceptionProductsData in exceptionProductsDbReader)
                {
                    // A null ProductId is turned into 0 rather than skipped, so it still produces
                    // a Product(0).
                    var productId = exceptionProductsData.GetIntValue("ProductId") ?? 0;
                    exceptionProducts.Add(new Product(productId));
                }
            }

            // Callers get null, not an empty exception, when nothing was found.
            return exceptionProducts.Count > 0 ? new KpiProductException(exceptionProducts) : null;
        }
    }
}

/*
 * Finds the customer's non-competitive products that are on the minimum must list for this
 * customer and the store rating's sales team and that have a '0' distribution answer in the latest
 * monitoring, returning them as a product kpi exception. CollectKpiException first calls
 * MinimumMustListProducts.InsertMinimumMustListProducts for the customer and rating date, then
 * runs the query, whose joins read MinimumMustListProductsInternal, so that call has to come
 * first. Each returned id becomes a Product, and null is returned when none qualify.
 */
namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    using System.Collections.Generic;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Products;

    /// <summary>
    /// Collects products as kpi exception (distribution of power products)
    /// </summary>
    internal class BuiltInDistributionOfPowerProductsKpiExceptionCollector : BuiltInKpiExceptionCollector
    {
        /// <summary>
        /// sql statement that retrieves all monitoring distribution exception products for given customer as power products without
        /// distribution
        /// </summary>
        private const string MonitoringPowerProductsWithoutDistributionStatement = @"
         select distinct MonitoringAnsRow.PRD_ID as ProductId  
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
                                                  join MinimumMustListProductsInternal
                                                    on MinimumMustListProductsInternal.CustomerId = @customerId
                                                   and MinimumMustListProductsInternal.SalesTeamId = @salesTeamId
                                                   and MinimumMustListProductsInternal.ProductId = MonitoringAnsRow.PRD_ID
                                             where LastMonitoringAns.MTD_ID = MonitoringDef.MTD_ID
                                               and LastMonitoringAns.CUS_ID = @customerId
                                                order by LastMonitoringAns.MTA_DateTime desc)      
        join MonitoringAnsRow 
                 on MonitoringAnsRow.MTA_ID = MonitoringAns.MTA_ID
                and MonitoringAnsRow.MTDR_ID = MonitoringDefRow.MTDR_ID              
                and coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer) = '0'
               join Product
                 on Product.PRD_ID = MonitoringAnsRow.PRD_ID
                and ((Product.PRD_Flags & @flagCompetetive) = 0)  %productCategoryStatementMacro% join MinimumMustListProductsInternal
                 on MinimumMustListProductsInternal.CustomerId = @customerId
                and MinimumMustListProductsInternal.SalesTeamId = @salesTeamId
                and MinimumMustListProductsInternal.ProductId = Product.PRD_ID";

        /// <summary>
        /// Initializes a new instance of the <see cref="BuiltInDistributionOfPowerProductsKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="storeRating">store rating for which exceptions will be collected</param>
        internal BuiltInDistributionOfPowerProductsKpiExceptionCollector(StoreRating storeRating)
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
            // Filled from the reader below; its count decides the return value.
            var exceptionProducts = new List<Product>();
            // Runs before the query because both the latest-answer subquery and the outer join
            // filter on MinimumMustListProductsInternal rows for this customer and sales team,
            // with the customer id and the rating's Date as input here.
            MinimumMustListProducts.InsertMinimumMustListProducts(this.StoreRating.Customer.CustomerInternalId, this.StoreRating.Date);
            // Unlike the plain distribution collector there is no grouping: one answer row whose
            // answer, or automatic answer when it is null, equals '0' is enough, and distinct
            // removes repeats of the same product. The latest answer per definition row is chosen
            // only among the customer's answers containing a row for a must-list product, newest
            // MTA_DateTime first. The category placeholder sits between the Product join and the
            // must-list join; an empty replacement leaves both joins intact, while a category id
            // adds a ProdCat join keeping categories whose PRC_IDPath starts with the given
            // category's path.
            using (var exceptionProductsDbReader = this.Database.ExecuteQuery(
                          BuiltInDistributionOfPowerProductsKpiExceptionCollector.
                          MonitoringPowerProductsWithoutDistributionStatement.Replace(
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
                          new DbIntParameter("salesTeamId", this.StoreRating.SalesTeam.SalesTeamInternalId),
                          new DbIntParameter("prodCategoryId", productCategoryId)))
            {
                // Each row is one product id, since the query selects distinct ids.
                foreach (var exceptionProductsData in exceptionProductsDbReader)
                {
                    // A null ProductId becomes 0, giving Product(0) rather than being skipped.
                    var productId = exceptionProductsData.GetIntValue("ProductId") ?? 0;
                    exceptionProducts.Add(new Product(productId));
                }
            }

            // Null rather than an empty exception signals that no must-list product met the
            // conditions.
            return exceptionProducts.Count > 0 ? new KpiProductException(exceptionProducts) : null;
        }
    }
}

/*
 * Finds the customer's non-competitive products whose lowest latest out-of-stock monitoring answer
 * is '1' and returns them as a product kpi exception. CollectKpiException substitutes the
 * product-category placeholder, runs the query with the customer from the StoreRating through the
 * inherited Database, and turns each returned id into a Product; with no match it returns null. A
 * category id narrows products to categories whose PRC_IDPath starts with that category's path.
 */
namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    using System.Collections.Generic;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Products;

    /// <summary>
    /// Collects the products as kpi exception (out of stock)
    /// </summary>
    internal class BuiltInOutOfStockKpiExceptionCollector : BuiltInKpiExceptionCollector
    {
        /// <summary>
        /// sql statement that retrieves all out of stock monitoring kpi exception products for given customer with prodCat
        /// </summary>
        private const string AllMonitoringExceptionProductsForOutOfStockAnsTypeStatement = @"
         select ProductId 
           from (select min(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer)) as result,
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
            where result = '1'";

        /// <summary>
        /// Initializes a new instance of the <see cref="BuiltInOutOfStockKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="storeRating">store rating for which exceptions will be collected</param>
        internal BuiltInOutOfStockKpiExceptionCollector(StoreRating storeRating)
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
            // Collected products end up here; an empty list leads to a null result.
            var exceptionProducts = new List<Product>();
            // The query matches the distribution collector's except for the answer type and the
            // aggregate: per product it takes the lowest answer, using the automatic answer when
            // the answer is null, and keeps the product only if that lowest value is '1', so
            // answers '1' and '1' keep it while '1' and '0' give '0' and drop it; a product whose
            // answers are all null yields null and is dropped. Latest answers are picked per
            // definition row, newest MTA_DateTime first, and products with the competitive flag
            // bit are left out.
            using (var exceptionProductsDbReader = this.Database.ExecuteQuery(
                BuiltInOutOfStockKpiExceptionCollector.AllMonitoringExceptionProductsForOutOfStockAnsTypeStatement.Replace(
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
                    (int)Monitorings.MonitoringQuestionDataType.OutOfStock),
                new DbIntParameter("customerId", this.StoreRating.Customer.CustomerInternalId),
                new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                new DbIntParameter("prodCategoryId", productCategoryId)))
            {
                foreach (var exceptionProductsData in exceptionProductsDbReader)
                {
                    // A null ProductId maps to 0, so it still yields Product(0).
                    var productId = exceptionProductsData.GetIntValue("ProductId") ?? 0;
                    exceptionProducts.Add(new Product(productId));
                }
            }

            // Null instead of an empty exception tells callers that no product qualified.
            return exceptionProducts.Count > 0 ? new KpiProductException(exceptionProducts) : null;
        }
    }
}

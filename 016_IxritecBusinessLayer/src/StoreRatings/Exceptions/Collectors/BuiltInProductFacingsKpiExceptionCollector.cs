namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Products;

    /// <summary>
    /// Collects the products as kpi exception (facings)
    /// </summary>
    internal class BuiltInProductFacingsKpiExceptionCollector : BuiltInKpiExceptionCollector
    {
        /// <summary>
        /// sql statement that retrieves all monitoring kpi exception products for given customer with prodCat
        /// </summary>
        private const string MonitoringProductsForFacingsStatement = @"
         select MonitoringAnsRow.PRD_ID as ProductId,
                sum(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer)) as Facings  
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
          %productCategoryStatementMacro% group by MonitoringAnsRow.PRD_ID";

        /// <summary>
        /// Dictionary including product’s  facings. if absent amount of facing is set to 1
        /// </summary>
        private readonly Dictionary<int, int> _requiredFacings;

        /// <summary>
        /// Initializes a new instance of the <see cref="BuiltInProductFacingsKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="storeRating">store rating for which exceptions will be collected</param>
        /// <param name="requiredFacings">dictionary including product’s  facings. if absent amount of facing is set to 1</param>
        internal BuiltInProductFacingsKpiExceptionCollector(StoreRating storeRating, Dictionary<int, int> requiredFacings)
            : base(storeRating)
        {
            // This is stored by reference with no null check. A null dictionary would throw on the
            // first row read.
            _requiredFacings = requiredFacings;
        }

        /// <summary>
        /// Collects the kpi exception based on store rating data
        /// </summary>
        /// <param name="productCategoryId">prod category id used within kpi (may be null)</param>
        /// <returns>exception data</returns>
        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            // Each tuple pairs a product with how many facings it is short of its minimum.
            var exceptionProducts = new List<Tuple<Product,int>>();
            // Numeric answers from the latest answer of each definition are summed per product, so
            // facings recorded for one product under several definitions add together.
            using (var exceptionProductsDbReader = Database.ExecuteQuery(
                MonitoringProductsForFacingsStatement.Replace(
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
                new DbIntParameter("questionDataType", (int)Monitorings.MonitoringQuestionDataType.Facings),
                new DbIntParameter("customerId", StoreRating.Customer.CustomerInternalId),
                new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                new DbIntParameter("prodCategoryId", productCategoryId)))
            {
                // Only products that have at least one numeric answer are checked. A product with
                // no answer is never reported, even when its minimum is above 0.
                foreach (var exceptionProductsData in exceptionProductsDbReader)
                {
                    var productId = exceptionProductsData.GetIntValue("ProductId") ?? 0;
                    // A null sum, which happens when all answers are null, counts as 0 facings.
                    var facingsAmount = exceptionProductsData.GetIntValue("Facings") ?? 0;
                    // A product missing from the dictionary needs 1 facing. A configured value of
                    // 0 or less means the product can never fall short.
                    var minimumAmount = _requiredFacings.Keys.Contains(productId) ? _requiredFacings[productId] : 1;
                    if (facingsAmount < minimumAmount)
                    {
                        // The shortfall is minimum minus actual. For example, a required 4 against
                        // 1 counted gives 3.
                        exceptionProducts.Add(new Tuple<Product,int>(new Product(productId), minimumAmount - facingsAmount));
                    }
                }
            }

            // Null means every answered product meets its minimum.
            return exceptionProducts.Count > 0 ? new KpiProductWithValueException(exceptionProducts) : null;
        }
    }
}

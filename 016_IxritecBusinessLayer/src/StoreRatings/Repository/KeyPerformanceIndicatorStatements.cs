/*
 * Holds SQL text fragments for key performance indicator queries. Two alternative category joins
 * narrow products to a category subtree, and two FROM-clause sources find a customer's latest
 * monitoring answer for each monitoring definition row of a given answer type. The fragments carry
 * named parameters that whoever runs the assembled statement must bind: @prodCategoryId,
 * @questionDataType, @customerId, @flagCompetetive and @salesTeamId. The two percent-delimited
 * tokens mark text to be replaced.
 */
using System.Linq;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
    /// <summary>
    /// Holds only constants; nothing here executes or concatenates the fragments.
    /// </summary>
    internal class KeyPerformanceIndicatorStatements
    {
        /// <summary>
        /// Both token values are wrapped in percent signs, unlike the @-prefixed SQL parameters, so
        /// a text replace on a token leaves the parameters untouched.
        /// </summary>
        public const string ProductCategoryStatementMacro = "%productCategoryStatementMacro%";
        public const string SelectStatementMacro = "%resultSelectStatementMacro%";

		public const string OnlyProductCategoryStatement = @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)";

        public const string ProductCategoryWithParentProductCategoryStatement = @"
               join ProdCat as ProdCatPath
                 on ProdCatPath.PRC_ID = Product.PRC_ID    
                and (  @prodCategoryId is null
                     or ProdCatPath.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                                       from ProdCat as ProdCategory
                                                      where ProdCategory.PRC_ID= @prodCategoryId)
                                                    )
                          
               join ProdCat as ProdCat
                 on ProdCat.PRC_ID in (select ParentProdCategory.PRC_ID
                                         from ProdCat as ParentProdCategory
                                        where instr('.'||ProdCatPath.PRC_IDPath, '.' || ParentProdCategory.PRC_ID || '.') > 0)";

        public const string AllMonitoringProductsForAnsTypeStatementSource = @" 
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
          ";

        public const string AllMonitoringAnswersPowerProductsForAnsTypeStatementSource = @" 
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
       ";
    }
}

/*
 * Computes store-rating key performance indicator scores for one customer from that customer's
 * latest monitoring answers, and also from a location count and from values the caller supplies.
 * Each monitoring indicator has three entry points. A category lister returns the product
 * categories that have answers, with their ancestors. A public two-argument achievement overload
 * is handed to each listed category as a delegate. A Get method turns the raw achievement
 * percentage into a KPI score and reports whether it reached 100. SQL text is built by filling two
 * placeholders in shared templates, one for the select clause and one for the category joins.
 * GetKpiAchievement does the shared scoring, comparing achievement with target through
 * CheckTargetOperator before applying a gradual or level-based rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
   /// <summary>
   /// Holds only the store rating and caches nothing, so each Get or achievement call queries the
   /// database again.
   /// </summary>
   internal class CalculateKeyPerformaceIndicatorRepository
   {

      /// <summary>
      /// Yields a row when a monitoring definition has a row of the requested answer type and the
      /// customer has an answer containing that row. The MonitoringAns join uses a scalar subquery
      /// ordered by MTA_DateTime descending, so it binds to the customer's most recent such answer.
      /// ExistAnswer only checks whether a value comes back; the 1 itself carries no meaning.
      /// </summary>
      private const string ExistsAnswerStatement =
         @"
         select 1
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
                                                order by LastMonitoringAns.MTA_DateTime desc)";


      /// <summary>
      /// Select clause that the category listers put in place of %resultSelectStatementMacro%.
      /// Combined with the parent-category joins, it returns one row per distinct category id,
      /// ancestors included.
      /// </summary>
      public const string SelectProductCategoryIdStatement =
         @"
         select distinct ProdCat.PRC_ID as ProductCategoryId ";

      /// <summary>
      /// Denominator select clause: the number of distinct products with an answer row in the
      /// latest answers. Used for distribution, out of stock, facings and power products.
      /// </summary>
      private const string SelectAllMonitoringProductsForAnsTypeStatement =
         @"
         select count(distinct MonitoringAnsRow.PRD_ID) ";

      /// <summary>
      /// Shared template for distribution, out of stock and facings. The caller fills
      /// %resultSelectStatementMacro% with a select clause and %productCategoryStatementMacro% with
      /// category joins or nothing. Rows are the answer rows of the customer's latest answer per
      /// definition row, limited to products whose PRD_Flags lack the competitive bit.
      /// </summary>
      private const string AllMonitoringProductsForAnsTypeStatement =
         @"%resultSelectStatementMacro% 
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
          %productCategoryStatementMacro% ";

      /// <summary>
      /// Distribution numerator. Per product it takes the largest effective answer (the manual
      /// answer, or the automatic one when the manual answer is null) and sums these per-product
      /// values. With 0/1 answers, a product counts once if any of its rows says 1: rows 0 and 1
      /// for one product and 0 for another sum to 1.
      /// </summary>
      private const string AllMonitoringProductsForDistributionAnsTypeStatement =
         @"
         select sum(result) 
           from (select max(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer)) as result  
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
          %productCategoryStatementMacro% group by MonitoringAnsRow.PRD_ID)";

      /// <summary>
      /// Out-of-stock numerator, the same shape as the distribution one but taking the smallest
      /// answer per product. With 0/1 answers, a product counts only when all its rows say 1: rows
      /// 1 and 0 for one product and 1 for another sum to 1.
      /// </summary>
      private const string AllMonitoringProductsForOutOfStockAnsTypeStatement =
         @"
         select sum(result) 
           from (select min(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer)) as result  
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
          %productCategoryStatementMacro% group by MonitoringAnsRow.PRD_ID)";

      /// <summary>
      /// Returns one row per product id with its summed facings answers. GetFacingsAchievement
      /// compares each sum with that product's required facings.
      /// </summary>
      private const string MonitoringProductsForFacingsStatement =
         @"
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
      /// Select clause for the share-of-shelf total: the summed facings answers. A sum over no rows
      /// is null, which GetShareOfShelfAchievement reports as no result.
      /// </summary>
      private const string SelectMonitoringProductsForShareOfShelfStatement =
         @"
         select sum(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer)) as Facings ";

      /// <summary>
      /// Share-of-shelf denominator template. Unlike the other templates it has no competitive-flag
      /// filter, so the total covers competitive and own products alike.
      /// </summary>
      private const string MonitoringProductsForShareOfShelfStatement =
         @"%resultSelectStatementMacro% from MonitoringDef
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
               %productCategoryStatementMacro% ";

      /// <summary>
      /// Share-of-shelf numerator: the same facings sum limited to non-competitive products. It
      /// covers a subset of the rows in the unfiltered total, which gives the own-products share.
      /// </summary>
      private const string MonitoringNoCompetetiveProductsForShareOfShelfStatement =
         @"
         select sum(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer)) as Facings  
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
          %productCategoryStatementMacro% ";

      /// <summary>
      /// Distinct-product count clause for the power-product template; its text matches
      /// SelectAllMonitoringProductsForAnsTypeStatement.
      /// </summary>
      private const string SelectMonitoringPowerProductsStatement =
         @"
         select count(distinct MonitoringAnsRow.PRD_ID) ";

      /// <summary>
      /// Power-product denominator template. It limits both the latest-answer subquery and the
      /// answer rows to products in MinimumMustListProductsInternal for the customer and sales
      /// team, so that table must be filled before this runs. The category macro sits right after
      /// the Product join, so any category joins land between the Product join and the must-list
      /// join.
      /// </summary>
      private const string MonitoringPowerProductsStatement =
         @"%resultSelectStatementMacro% 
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
               join Product
                 on Product.PRD_ID = MonitoringAnsRow.PRD_ID
                and ((Product.PRD_Flags & @flagCompetetive) = 0) %productCategoryStatementMacro%
               join MinimumMustListProductsInternal
                 on MinimumMustListProductsInternal.CustomerId = @customerId
                and MinimumMustListProductsInternal.SalesTeamId = @salesTeamId
                and MinimumMustListProductsInternal.ProductId = Product.PRD_ID";

      /// <summary>
      /// Power-product numerator. It has the same must-list limits as
      /// MonitoringPowerProductsStatement but counts only products with an answer row whose
      /// effective answer equals '1'. Example: 5 answered must-list products, 3 of them with '1',
      /// give 3 here against 5 from the count.
      /// </summary>
      private const string MonitoringPowerProductsWithDistributionStatement =
         @"
         select count(distinct MonitoringAnsRow.PRD_ID)  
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
               and coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer) = '1'
            join Product
               on Product.PRD_ID = MonitoringAnsRow.PRD_ID
               and ((Product.PRD_Flags & @flagCompetetive) = 0) %productCategoryStatementMacro% join MinimumMustListProductsInternal
               on MinimumMustListProductsInternal.CustomerId = @customerId
               and MinimumMustListProductsInternal.SalesTeamId = @salesTeamId
               and MinimumMustListProductsInternal.ProductId = Product.PRD_ID";

      /// <summary>
      /// Counts the LocationData rows recorded for the store rating's activity. GetLocations uses
      /// that number directly as an absolute achievement.
      /// </summary>
      private const string CountLocationsStatement = @"
         select count()
           from LocationData 
          where LocationData.APP_ID = @activityId";

      /// <summary>
      /// Supplies the customer, sales team, activity id and date bound into the queries; it is set
      /// once in the constructor.
      /// </summary>
      private readonly StoreRating _storeRating;

      internal CalculateKeyPerformaceIndicatorRepository(StoreRating storeRating)
      {
         _storeRating = storeRating;
      }

      #region Distribution

      /// <summary>
      /// Lists the categories that have distribution data, wrapping each in a KpiProductCategory
      /// that carries the KPI and a delegate to compute that category's own achievement later. The
      /// parent-category variant makes every ancestor of an answered product's category appear too,
      /// limited to the KPI's category subtree when ProductCategoryInternalId is set.
      /// </summary>
      internal List<KpiProductCategory> GetDistributionCategories(KeyPerformanceIndicator keyPerformanceIndicator)
      {
         List<KpiProductCategory> productCategories = new List<KpiProductCategory>();

         var parameters = new List<DbParameter>();
         // The builder clears and refills the parameter list, so it must run before
         // parameters.ToArray() below.
         var statement = GetAllDistributionStatementWithParameters(keyPerformanceIndicator.ProductCategoryInternalId, parameters, true);
         // The builder leaves the select placeholder open so the same join text can serve both
         // listing and counting; only here does it get the category-id clause.
         statement = statement.Replace("%resultSelectStatementMacro%", SelectProductCategoryIdStatement);
         // Binds to the public two-argument overload, the only one matching the delegate
         // signature.
         var getAchievement = new System.Func<int, KeyPerformanceIndicator, decimal?>(GetDistributionAchievement);

         using (var reader = DatabaseContext.Current.Database.ExecuteQuery(statement, true, parameters.ToArray()))
         {
            foreach (DbDataReaderData item in reader)
            {
               // A null category id becomes 0 instead of being skipped.
               var productCategoryInternalId = item.GetIntValue("ProductCategoryId").GetValueOrDefault();
               productCategories.Add(new KpiProductCategory(productCategoryInternalId, keyPerformanceIndicator, getAchievement));
            }
         }

         return productCategories;
      }

      /// <summary>
      /// Scores distribution against a greater-or-equal target, so a higher percentage is better.
      /// If the customer has no distribution answers, both outputs are null and the result is
      /// false. Otherwise the outputs hold the raw percentage and the KPI score, and the result is
      /// true only for a score of at least 100.
      /// </summary>
      internal bool GetDistribution(RecalculationKpiAchievementType recalculationKpiAchievementType, RecalculationKpiOverAchievementType recalculationKpiOverAchievementType, decimal targetValue, Dictionary<decimal, decimal> targetLevelValues, int? productCategoryInternalId, out decimal? kpiAchievement, out decimal? achievement)
      {
         // The existence check covers the customer as a whole, not the category. A category
         // without answers can pass it and still end with a null achievement from a zero count.
         if (ExistAnswer(MonitoringQuestionDataType.Distribution))
         {
            achievement = GetDistributionAchievement(productCategoryInternalId);
            kpiAchievement = GetKpiAchievement(recalculationKpiAchievementType, recalculationKpiOverAchievementType, targetValue, targetLevelValues, TargetOperator.GreaterThanOrEqual, achievement, AchievementType.Percentage);
         }
         else
         {
            kpiAchievement = null;
            achievement = null;
         }

         // A null score (no answers, no counted products, or an enum value no switch handles)
         // reads as not achieved.
         return kpiAchievement.HasValue && kpiAchievement.Value >= 100;
      }

      /// <summary>
      /// Per-category entry point reached through the delegate. The KPI argument is not used for
      /// distribution and exists only to fit the delegate signature. Returns null when the customer
      /// has no distribution answers.
      /// </summary>
      internal decimal? GetDistributionAchievement(int productCategoryId, KeyPerformanceIndicator keyPerformanceIndicator)
      {
         return ExistAnswer(MonitoringQuestionDataType.Distribution)
            ? GetDistributionAchievement((int?)productCategoryId)
            : (decimal?)null;
      }

      #endregion

      #region OutOfStock

      /// <summary>
      /// Out-of-stock counterpart of GetDistributionCategories: the same ancestor listing, over
      /// out-of-stock answer rows.
      /// </summary>
      internal List<KpiProductCategory> GetOutOfStockCategories(KeyPerformanceIndicator keyPerformanceIndicator)
      {
         List<KpiProductCategory> productCategories = new List<KpiProductCategory>();
         
         var parameters = new List<DbParameter>();
         var statement = GetAllOutOfStockStatementWithParameters(keyPerformanceIndicator.ProductCategoryInternalId, parameters, true);
         statement = statement.Replace("%resultSelectStatementMacro%", SelectProductCategoryIdStatement);
         var getAchievement = new System.Func<int, KeyPerformanceIndicator, decimal?>(GetOutOfStockAchievement);

         using (var reader = DatabaseContext.Current.Database.ExecuteQuery(statement, true, parameters.ToArray()))
         {
            foreach (DbDataReaderData item in reader)
            {
               var productCategoryInternalId = item.GetIntValue("ProductCategoryId").GetValueOrDefault();
               productCategories.Add(new KpiProductCategory(productCategoryInternalId, keyPerformanceIndicator, getAchievement));
            }
         }

         return productCategories;
      }

      /// <summary>
      /// Scores out of stock against a less-or-equal target, so a lower percentage is better. The
      /// null and boolean rules match GetDistribution.
      /// </summary>
      internal bool GetOutOfStock(RecalculationKpiAchievementType recalculationKpiAchievementType, RecalculationKpiOverAchievementType recalculationKpiOverAchievementType, decimal targetValue, Dictionary<decimal, decimal> targetLevelValues, int? productCategoryInternalId, out decimal? kpiAchievement, out decimal? achievement)
      {
         if (ExistAnswer(MonitoringQuestionDataType.OutOfStock))
         {
            achievement = GetOutOfStockAchievement(productCategoryInternalId);
            // With a percentage target below 100, the gradual rule scales by distance to 100.
            // Example: target 10 and achievement 20 give (100 - 20) / (100 - 10) * 100, about
            // 88.9.
            kpiAchievement = GetKpiAchievement(recalculationKpiAchievementType, recalculationKpiOverAchievementType, targetValue, targetLevelValues, TargetOperator.LessThanOrEqual, achievement, AchievementType.Percentage);
         }
         else
         {
            kpiAchievement = null;
            achievement = null;
         }

         return kpiAchievement.HasValue && kpiAchievement.Value >= 100;
      }

      /// <summary>
      /// Delegate target for out-of-stock categories; null when the customer has no out-of-stock
      /// answers.
      /// </summary>
      internal decimal? GetOutOfStockAchievement(int productCategoryId, KeyPerformanceIndicator keyPerformanceIndicator)
      {
         return ExistAnswer(MonitoringQuestionDataType.OutOfStock)
            ? GetOutOfStockAchievement((int?)productCategoryId)
            : (decimal?)null;
      }

      #endregion

      #region Facings

      /// <summary>
      /// Facings counterpart of GetDistributionCategories.
      /// </summary>
      internal List<KpiProductCategory> GetFacingsCategories(KeyPerformanceIndicator keyPerformanceIndicator)
      {
         List<KpiProductCategory> productCategories = new List<KpiProductCategory>();
         
         var parameters = new List<DbParameter>();
         var statement = GetAllFacingsStatementWithParameters(keyPerformanceIndicator.ProductCategoryInternalId, parameters, true);
         statement = statement.Replace("%resultSelectStatementMacro%", SelectProductCategoryIdStatement);
         var getAchievement = new System.Func<int, KeyPerformanceIndicator, decimal?>(GetFacingsAchievement);

         using (var reader = DatabaseContext.Current.Database.ExecuteQuery(statement, true, parameters.ToArray()))
         {
            foreach (DbDataReaderData item in reader)
            {
               var productCategoryInternalId = item.GetIntValue("ProductCategoryId").GetValueOrDefault();
               productCategories.Add(new KpiProductCategory(productCategoryInternalId, keyPerformanceIndicator, getAchievement));
            }
         }

         return productCategories;
      }

      /// <summary>
      /// requiredFacings maps a product id to its minimum facings count; products not in the map
      /// need one facing.
      /// </summary>
      internal bool GetFacings(RecalculationKpiAchievementType recalculationKpiAchievementType, RecalculationKpiOverAchievementType recalculationKpiOverAchievementType, decimal targetValue, Dictionary<decimal, decimal> targetLevelValues, Dictionary<int, int> requiredFacings, int? productCategoryInternalId, out decimal? kpiAchievement, out decimal? achievement)
      {
         if (ExistAnswer(MonitoringQuestionDataType.Facings))
         {
            achievement = GetFacingsAchievement(requiredFacings, productCategoryInternalId);
            kpiAchievement = GetKpiAchievement(recalculationKpiAchievementType, recalculationKpiOverAchievementType, targetValue, targetLevelValues, TargetOperator.GreaterThanOrEqual, achievement, AchievementType.Percentage);
         }
         else
         {
            kpiAchievement = null;
            achievement = null;
         }

         return kpiAchievement.HasValue && kpiAchievement.Value >= 100;
      }

      /// <summary>
      /// Unlike the other delegate overloads, this one uses the KPI, passing its RequiredFacings
      /// map to the per-category calculation.
      /// </summary>
      internal decimal? GetFacingsAchievement(int productCategoryId, KeyPerformanceIndicator keyPerformanceIndicator)
      {
         return ExistAnswer(MonitoringQuestionDataType.Facings)
            ? GetFacingsAchievement(keyPerformanceIndicator.RequiredFacings, (int?)productCategoryId)
            : (decimal?)null;
      }

      #endregion

      #region ShareOfShelf

      /// <summary>
      /// Share-of-shelf category listing. Its template has no competitive filter, so categories
      /// holding only competitive products also appear.
      /// </summary>
      internal List<KpiProductCategory> GetShareOfShelfCategories(KeyPerformanceIndicator keyPerformanceIndicator)
      {
         List<KpiProductCategory> productCategories = new List<KpiProductCategory>();
         
         var parameters = new List<DbParameter>();
         var statement = GetAllShareOfShelfStatementWithParameters(keyPerformanceIndicator.ProductCategoryInternalId, parameters, true);
         statement = statement.Replace("%resultSelectStatementMacro%", SelectProductCategoryIdStatement);
         var getAchievement = new System.Func<int, KeyPerformanceIndicator, decimal?>(GetShareOfShelfAchievement);

         using (var reader = DatabaseContext.Current.Database.ExecuteQuery(statement, true, parameters.ToArray()))
         {
            foreach (DbDataReaderData item in reader)
            {
               var productCategoryInternalId = item.GetIntValue("ProductCategoryId").GetValueOrDefault();
               productCategories.Add(new KpiProductCategory(productCategoryInternalId, keyPerformanceIndicator, getAchievement));
            }
         }

         return productCategories;
      }

      /// <summary>
      /// Share of shelf has no answer type of its own; it checks for and reads facings answers.
      /// </summary>
      internal bool GetShareOfShelf(RecalculationKpiAchievementType recalculationKpiAchievementType, RecalculationKpiOverAchievementType recalculationKpiOverAchievementType, decimal targetValue, Dictionary<decimal, decimal> targetLevelValues, int? productCategoryInternalId, out decimal? kpiAchievement, out decimal? achievement)
      {
         if (ExistAnswer(MonitoringQuestionDataType.Facings))
         {
            achievement = GetShareOfShelfAchievement(productCategoryInternalId);
            kpiAchievement = GetKpiAchievement(recalculationKpiAchievementType, recalculationKpiOverAchievementType, targetValue, targetLevelValues, TargetOperator.GreaterThanOrEqual, achievement, AchievementType.Percentage);
         }
         else
         {
            kpiAchievement = null;
            achievement = null;
         }

         return kpiAchievement.HasValue && kpiAchievement.Value >= 100;
      }

      /// <summary>
      /// Delegate target for share-of-shelf categories, gated on the customer having facings
      /// answers.
      /// </summary>
      internal decimal? GetShareOfShelfAchievement(int productCategoryId, KeyPerformanceIndicator keyPerformanceIndicator)
      {
         return ExistAnswer(MonitoringQuestionDataType.Facings)
            ? GetShareOfShelfAchievement((int?)productCategoryId)
            : (decimal?)null;
      }

      #endregion

      #region PowerProductsPresentOnShelf

      /// <summary>
      /// Power-product category listing over distribution answers of must-list products. It does
      /// not refill MinimumMustListProductsInternal itself, so it sees whatever that table holds
      /// when it runs.
      /// </summary>
      internal List<KpiProductCategory> GetPowerProductsPresentOnShelfCategories(KeyPerformanceIndicator keyPerformanceIndicator)
      {
         List<KpiProductCategory> productCategories = new List<KpiProductCategory>();

         var parameters = new List<DbParameter>();
         var statement = GetAllPowerProductsStatementWithParameters(keyPerformanceIndicator.ProductCategoryInternalId, parameters, true);
         statement = statement.Replace("%resultSelectStatementMacro%", SelectProductCategoryIdStatement);
         var getAchievement = new System.Func<int, KeyPerformanceIndicator, decimal?>(GetPowerProductsPresentOnShelfAchievement);

         using (var reader = DatabaseContext.Current.Database.ExecuteQuery(statement, true, parameters.ToArray()))
         {
            foreach (DbDataReaderData item in reader)
            {
               var productCategoryInternalId = item.GetIntValue("ProductCategoryId").GetValueOrDefault();
               productCategories.Add(new KpiProductCategory(productCategoryInternalId, keyPerformanceIndicator, getAchievement));
            }
         }

         return productCategories;
      }

      /// <summary>
      /// Power products are scored on distribution answers. The existence check looks for any
      /// distribution answer, not a must-list one, so if no must-list product was answered the
      /// achievement is null.
      /// </summary>
      internal bool GetPowerProductsPresentOnShelf(RecalculationKpiAchievementType recalculationKpiAchievementType, RecalculationKpiOverAchievementType recalculationKpiOverAchievementType, decimal targetLevelValue, Dictionary<decimal, decimal> targetLevelValues, int? productCategoryInternalId, out decimal? kpiAchievement, out decimal? achievement)
      {
         if (ExistAnswer(MonitoringQuestionDataType.Distribution))
         {
            achievement = GetPowerProductsAchievement(productCategoryInternalId);
            kpiAchievement = GetKpiAchievement(recalculationKpiAchievementType, recalculationKpiOverAchievementType, targetLevelValue, targetLevelValues, TargetOperator.GreaterThanOrEqual, achievement, AchievementType.Percentage);
         }
         else
         {
            kpiAchievement = null;
            achievement = null;
         }

         return kpiAchievement.HasValue && kpiAchievement.Value >= 100;
      }

      /// <summary>
      /// Delegate target for power-product categories. Each call refills the must-list table
      /// through GetPowerProductsAchievement before counting.
      /// </summary>
      internal decimal? GetPowerProductsPresentOnShelfAchievement(int productCategoryId, KeyPerformanceIndicator keyPerformanceIndicator)
      {
         return ExistAnswer(MonitoringQuestionDataType.Distribution)
            ? GetPowerProductsAchievement((int?)productCategoryId)
            : (decimal?)null;
      }

      #endregion

      #region Routine

      /// <summary>
      /// Routine KPI: the achievement is the number of locations recorded for the activity, scored
      /// as an absolute value against the target. There is no existence check, so zero locations
      /// give an achievement of 0 rather than null.
      /// </summary>
      internal bool GetLocations(RecalculationKpiAchievementType recalculationKpiAchievementType, RecalculationKpiOverAchievementType recalculationKpiOverAchievementType, decimal targetValue, Dictionary<decimal, decimal> targetLevelValues, out decimal? kpiAchievement, out decimal? achievement)
      {
         // The int count widens to decimal? on assignment.
         achievement = DatabaseContext.Current.Database.ExecuteScalar<int>(CountLocationsStatement, true, new DbIntParameter("activityId", _storeRating.ActivityInternalId));
         kpiAchievement = GetKpiAchievement(recalculationKpiAchievementType, recalculationKpiOverAchievementType, targetValue, targetLevelValues, TargetOperator.GreaterThanOrEqual, achievement, AchievementType.Absolute);

         return kpiAchievement.HasValue && kpiAchievement.Value >= 100;
      }

      #endregion

      #region Custom

      /// <summary>
      /// Scores a value computed elsewhere using the caller's operator and achievement type. A null
      /// achievement yields a null score and false.
      /// </summary>
      internal bool GetCustom(RecalculationKpiAchievementType recalculationKpiAchievementType, RecalculationKpiOverAchievementType recalculationKpiOverAchievementType, decimal? achievement, TargetOperator targetOperator, decimal targetValue, Dictionary<decimal, decimal> targetLevelValues, AchievementType achievementType, out decimal? kpiAchievement)
      {
         kpiAchievement = GetKpiAchievement(recalculationKpiAchievementType, recalculationKpiOverAchievementType, targetValue, targetLevelValues, targetOperator, achievement, achievementType);
         return kpiAchievement.HasValue && kpiAchievement.Value >= 100;
      }

      #endregion

      #region Private

      /// <summary>
      /// Builds the distribution statement with category joins and fills the parameter list to
      /// match, leaving %resultSelectStatementMacro% for the caller. With
      /// withParentProductCategories, each product row is repeated for its category and every
      /// ancestor so select distinct can list them. Without it, the product's category must lie
      /// under the requested one, and no filter applies when none is requested.
      /// </summary>
      private string GetAllDistributionStatementWithParameters(int? productCategoryInternalId, List<DbParameter> paremeters, bool withParentProductCategories)
      {
         // The list is an output parameter; clearing it keeps parameters from an earlier build out
         // of the query's array.
         paremeters.Clear();
         // ProdCatPath is the product's category, kept when @prodCategoryId is null or its
         // PRC_IDPath starts with the requested category's path (the like with '%' is a prefix
         // test). The second join takes each category whose id appears between dots in the path
         // prefixed with a dot. For a path written 1.5.9., ids 1, 5 and 9 all match.
         var statement = CalculateKeyPerformaceIndicatorRepository.AllMonitoringProductsForAnsTypeStatement.Replace("%productCategoryStatementMacro%",
            withParentProductCategories ?
               @"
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
                                        where instr('.'||ProdCatPath.PRC_IDPath, '.' || ParentProdCategory.PRC_ID || '.') > 0)"

               : productCategoryInternalId.HasValue
                  ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                  : String.Empty);

         // @questionDataType selects which definition rows every join in the template compares.
         paremeters.Add(new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Distribution));
         paremeters.Add(new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId));
         paremeters.Add(new DbIntParameter("flagCompetetive", Product.FlagCompetetive));
         // prodCategoryId is bound even when null. The parent-category join tests it with "is
         // null"; the other variants omit its join when no category is given.
         paremeters.Add(new DbIntParameter("prodCategoryId", productCategoryInternalId));

         return statement;
      }

      /// <summary>
      /// Distribution percentage: the summed per-product maximum answers over the count of distinct
      /// answered products, times 100. Example: 8 products, 6 with a 1 somewhere, give 6 / 8 * 100
      /// = 75. Returns null when the count is 0, so no division by zero occurs.
      /// </summary>
      private decimal? GetDistributionAchievement(int? productCategoryInternalId)
      {
         decimal? result = null;

         var paremeters = new List<DbParameter>();
         // Built without parent categories, so the count covers only products in the requested
         // subtree, or all products when no category is given.
         var statmentCount = GetAllDistributionStatementWithParameters(productCategoryInternalId, paremeters, false);
         statmentCount = statmentCount.Replace("%resultSelectStatementMacro%", CalculateKeyPerformaceIndicatorRepository.SelectAllMonitoringProductsForAnsTypeStatement);
         // Storing the count as decimal makes the later division keep fractions instead of
         // truncating.
         decimal allMonitoringQuestions = DatabaseContext.Current.Database.ExecuteScalar<int>(statmentCount, true, paremeters.ToArray());
         if (allMonitoringQuestions != 0)
         {
            // The numerator is built inline with the same category join and the same four
            // parameters as the count, so both cover the same products. A change to one must be
            // mirrored in the other.
            decimal monitoringQuestionAnswers =
               DatabaseContext.Current.Database.ExecuteScalar<int>(CalculateKeyPerformaceIndicatorRepository.AllMonitoringProductsForDistributionAnsTypeStatement.Replace("%productCategoryStatementMacro%",
                  productCategoryInternalId.HasValue
                     ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                     : String.Empty), true, new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Distribution),
                  new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId),
                  new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                  new DbIntParameter("prodCategoryId", productCategoryInternalId)
                           );
            result = monitoringQuestionAnswers / allMonitoringQuestions * 100;
         }

         return result;
      }

      /// <summary>
      /// Out-of-stock counterpart of GetAllDistributionStatementWithParameters; only the bound
      /// answer type differs.
      /// </summary>
      private string GetAllOutOfStockStatementWithParameters(int? productCategoryInternalId, List<DbParameter> paremeters, bool withParentProductCategories)
      {
         paremeters.Clear();
         string statement = CalculateKeyPerformaceIndicatorRepository.AllMonitoringProductsForAnsTypeStatement.Replace("%productCategoryStatementMacro%",
            withParentProductCategories ?
               @"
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
                                        where instr('.'||ProdCatPath.PRC_IDPath, '.' || ParentProdCategory.PRC_ID || '.') > 0)"

               : productCategoryInternalId.HasValue
                  ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                  : String.Empty);

         paremeters.Add(new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.OutOfStock));
         paremeters.Add(new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId));
         paremeters.Add(new DbIntParameter("flagCompetetive", Product.FlagCompetetive));
         paremeters.Add(new DbIntParameter("prodCategoryId", productCategoryInternalId));

         return statement;
      }

      /// <summary>
      /// Out-of-stock percentage: the summed per-product minimum answers over the distinct product
      /// count, times 100. Example: 10 products, 2 of them with every row at 1, give 20. Null when
      /// no products are counted.
      /// </summary>
      private decimal? GetOutOfStockAchievement(int? productCategoryInternalId)
      {
         decimal? result = null;

         var paremeters = new List<DbParameter>();
         var statmentCount = GetAllOutOfStockStatementWithParameters(productCategoryInternalId, paremeters, false);
         statmentCount = statmentCount.Replace("%resultSelectStatementMacro%", CalculateKeyPerformaceIndicatorRepository.SelectAllMonitoringProductsForAnsTypeStatement);
         decimal allMonitoringQuestions = DatabaseContext.Current.Database.ExecuteScalar<int>(statmentCount, true, paremeters.ToArray());
         if (allMonitoringQuestions != 0)
         {
            // Uses the same category join and parameters as the count above, so numerator and
            // denominator refer to the same products.
            decimal monitoringQuestionAnswers =
               DatabaseContext.Current.Database.ExecuteScalar<int>(CalculateKeyPerformaceIndicatorRepository.AllMonitoringProductsForOutOfStockAnsTypeStatement.Replace("%productCategoryStatementMacro%",
                     productCategoryInternalId.HasValue
                        ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                        : String.Empty), true, new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.OutOfStock),
                     new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId),
                     new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                     new DbIntParameter("prodCategoryId", productCategoryInternalId)
                  );
            // Decimal division, so 2 / 10 * 100 gives 20, not 0.
            result = monitoringQuestionAnswers / allMonitoringQuestions * 100;
         }

         return result;
      }

      /// <summary>
      /// Facings counterpart of the distribution builder, binding the facings answer type.
      /// </summary>
      private string GetAllFacingsStatementWithParameters(int? productCategoryInternalId, List<DbParameter> paremeters, bool withParentProductCategories)
      {
         paremeters.Clear();
         var statement = CalculateKeyPerformaceIndicatorRepository.AllMonitoringProductsForAnsTypeStatement.Replace("%productCategoryStatementMacro%",
            withParentProductCategories ?
               @"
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
                                        where instr('.'||ProdCatPath.PRC_IDPath, '.' || ParentProdCategory.PRC_ID || '.') > 0)"

               : productCategoryInternalId.HasValue
                  ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                  : String.Empty);

         paremeters.Add(new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Facings));
         paremeters.Add(new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId));
         paremeters.Add(new DbIntParameter("flagCompetetive", Product.FlagCompetetive));
         paremeters.Add(new DbIntParameter("prodCategoryId", productCategoryInternalId));

         return statement;
      }

      /// <summary>
      /// Facings percentage: the share of counted products whose summed facings reach their
      /// required number. Example: required map {7: 3} and sums 7→2, 8→1, 9→0, 10→5 leave products
      /// 8 and 10 meeting their target (8 and 10 default to 1), so 2 / 4 * 100 = 50. Null when no
      /// products are counted.
      /// </summary>
      private decimal? GetFacingsAchievement(Dictionary<int, int> requiredFacings, int? productCategoryInternalId)
      {
         decimal? result = null;

         var parameters = new List<DbParameter>();
         var statementCount = GetAllFacingsStatementWithParameters(productCategoryInternalId, parameters, false);
         statementCount = statementCount.Replace("%resultSelectStatementMacro%", CalculateKeyPerformaceIndicatorRepository.SelectAllMonitoringProductsForAnsTypeStatement);
         // Denominator: distinct non-competitive products with a facings answer, in the subtree
         // when a category is given.
         decimal allMonitoringProducts = DatabaseContext.Current.Database.ExecuteScalar<int>(statementCount, true, parameters.ToArray());

         if (allMonitoringProducts != 0)
         {
            decimal countProductsWithCorrectFacings = 0;
            // Reads the per-product sums under the same category limit and parameters as the
            // count; the using block disposes the reader.
            using (var connectionProvider = DatabaseContext.Current.Database.ExecuteQuery(CalculateKeyPerformaceIndicatorRepository.MonitoringProductsForFacingsStatement.Replace("%productCategoryStatementMacro%",
               productCategoryInternalId.HasValue
                  ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                  : String.Empty), true, new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Facings),
               new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId),
               new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
               new DbIntParameter("prodCategoryId", productCategoryInternalId)
              )
            )
            {
               foreach (DbDataReaderData item in connectionProvider)
               {
                  var productId = item.GetIntValue("ProductId").GetValueOrDefault();
                  // A null sum counts as 0 facings.
                  var monitoryQuestionFacingsAnswer = item.GetIntValue("Facings").GetValueOrDefault();
                  // Products missing from requiredFacings need at least one facing.
                  int facings = requiredFacings.Keys.Contains(productId) ? requiredFacings[productId] : 1;
                  if (monitoryQuestionFacingsAnswer >= facings)
                  {
                     countProductsWithCorrectFacings++;
                  }
               }
            }

            // Decimal division by allMonitoringProducts, which is known to be non-zero here.
            result = countProductsWithCorrectFacings / allMonitoringProducts * 100;
         }

         return result;
      }

      private string GetAllShareOfShelfStatementWithParameters(int? productCategoryInternalId, List<DbParameter> paremeters, bool withParentProductCategories)
      {
         paremeters.Clear();
         string statement = CalculateKeyPerformaceIndicatorRepository.MonitoringProductsForShareOfShelfStatement.Replace("%productCategoryStatementMacro%",
            withParentProductCategories ?
               @"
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
                                        where instr('.'||ProdCatPath.PRC_IDPath, '.' || ParentProdCategory.PRC_ID || '.') > 0)"

               : productCategoryInternalId.HasValue
                  ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                  : String.Empty);

         paremeters.Add(new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Facings));
         paremeters.Add(new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId));
         paremeters.Add(new DbIntParameter("prodCategoryId", productCategoryInternalId));

         return statement;
      }

      /// <summary>
      /// Share of shelf: non-competitive facings as a percentage of all facings. Example: 40
      /// facings in total, 30 on own products, give 30 / 40 * 100 = 75. A null total (no rows)
      /// gives null; a total of 0 gives 0 without running the numerator.
      /// </summary>
      private decimal? GetShareOfShelfAchievement(int? productCategoryInternalId)
      {
         const int percentageConstant = 100;

         decimal? result = null;

         var parameters = new List<DbParameter>();
         var statementCount = GetAllShareOfShelfStatementWithParameters(productCategoryInternalId, parameters, false);
         statementCount = statementCount.Replace("%resultSelectStatementMacro%", CalculateKeyPerformaceIndicatorRepository.SelectMonitoringProductsForShareOfShelfStatement);
         // Read as int? so a null sum over no rows stays distinct from a real 0.
         decimal? monitoryFacingCount = DatabaseContext.Current.Database.ExecuteScalar<int?>(statementCount, true, parameters.ToArray()) ;

         if (monitoryFacingCount != null)
         {
            if (monitoryFacingCount != 0)
            {
               // The numerator reuses the category join but adds the competitive filter and its
               // parameter, so it sums a subset of the total's rows.
               decimal countNotCompetetiveProducts =
                  DatabaseContext.Current.Database.ExecuteScalar<int>(CalculateKeyPerformaceIndicatorRepository.MonitoringNoCompetetiveProductsForShareOfShelfStatement.Replace("%productCategoryStatementMacro%",
               productCategoryInternalId.HasValue
                  ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                  : String.Empty), true, new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Facings),
               new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId),
               new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
               new DbIntParameter("prodCategoryId", productCategoryInternalId)
              );
               // decimal? division, non-null and non-zero in its divisor because of the checks
               // above.
               result = countNotCompetetiveProducts / monitoryFacingCount * percentageConstant;
            }
            else
            {
               // Zero total facings score 0% instead of null, and no division is attempted.
               result = (decimal)0;
            }
         }

         return result;
      }

      /// <summary>
      /// Power-product builder. It binds the distribution answer type plus salesTeamId, which the
      /// must-list joins need in both the subquery and the main query.
      /// </summary>
      private string GetAllPowerProductsStatementWithParameters(int? productCategoryInternalId, List<DbParameter> paremeters, bool withParentProductCategories)
      {
         paremeters.Clear();
         var statement = CalculateKeyPerformaceIndicatorRepository.MonitoringPowerProductsStatement.Replace("%productCategoryStatementMacro%",
            withParentProductCategories ?
               @"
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
                                        where instr('.'||ProdCatPath.PRC_IDPath, '.' || ParentProdCategory.PRC_ID || '.') > 0)"

               : productCategoryInternalId.HasValue
                  ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                  : String.Empty);

         paremeters.Add(new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Distribution));
         paremeters.Add(new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId));
         paremeters.Add(new DbIntParameter("flagCompetetive", Product.FlagCompetetive));
         paremeters.Add(new DbIntParameter("salesTeamId", _storeRating.SalesTeam.SalesTeamInternalId));
         paremeters.Add(new DbIntParameter("prodCategoryId", productCategoryInternalId));

         return statement;
      }

      /// <summary>
      /// Power-product percentage: must-list products answered '1' over all answered must-list
      /// products, times 100. Null when no must-list product was answered.
      /// </summary>
      private decimal? GetPowerProductsAchievement(int? productCategoryInternalId)
      {
         decimal? result = null;

         var statementCountParameters = new List<DbParameter>();
         var statementCount = GetAllPowerProductsStatementWithParameters(productCategoryInternalId, statementCountParameters, false);
         statementCount = statementCount.Replace("%resultSelectStatementMacro%", CalculateKeyPerformaceIndicatorRepository.SelectAllMonitoringProductsForAnsTypeStatement);
         // Refills the must-list table for the customer and rating date before either
         // power-product query runs. The statement above is only text so far. Moving this call
         // after the ExecuteScalar below would make the count read the table before it is filled
         // for this customer and date.
         MinimumMustListProducts.InsertMinimumMustListProducts(_storeRating.Customer.CustomerInternalId, _storeRating.Date);

         // Applies the generic distinct-product count clause to the must-list template.
         decimal countProducts = DatabaseContext.Current.Database.ExecuteScalar<int>(statementCount, true, statementCountParameters.ToArray());
         if (countProducts != 0)
         {
            // Counts must-list products whose effective answer is '1', under the same category
            // limit and parameters as the count.
            decimal countProductsWithDistribution = DatabaseContext.Current.Database.ExecuteScalar<int>(CalculateKeyPerformaceIndicatorRepository.MonitoringPowerProductsWithDistributionStatement.Replace("%productCategoryStatementMacro%",
               productCategoryInternalId.HasValue
                  ? @"
               join ProdCat       
                 on ProdCat.PRC_ID = Product.PRC_ID
                and ProdCat.PRC_IDPath like (select ProdCategory.PRC_IDPath  || '%'
                                               from ProdCat as ProdCategory
                                              where ProdCategory.PRC_ID= @prodCategoryId)"
                  : String.Empty), true, new DbIntParameter("questionDataType", (int)Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Distribution),
               new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId),
               new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
               new DbIntParameter("salesTeamId", _storeRating.SalesTeam.SalesTeamInternalId),
               new DbIntParameter("prodCategoryId", productCategoryInternalId)
                              );
            // Example: 3 distributed out of 5 counted gives 3 / 5 * 100 = 60.
            result = countProductsWithDistribution / countProducts * 100;
         }

         return result;
      }

      /// <summary>
      /// Turns an achievement into a KPI score in percent. When the target is met, the
      /// over-achievement rule applies: NotAllowed caps the score at 100, GraduallyDecline lets it
      /// pass 100, and DefineLevels uses the levels. When the target is missed, the achievement
      /// rule applies: Binary gives 0 and the others compute a partial score. A null achievement,
      /// or an enum value with no case, leaves the score null.
      /// </summary>
      private decimal? GetKpiAchievement(RecalculationKpiAchievementType recalculationKpiAchievementType, RecalculationKpiOverAchievementType recalculationKpiOverAchievementType, decimal targetValue, Dictionary<decimal, decimal> targetLevelValues, TargetOperator targetOperator, decimal? achievement, AchievementType achievementType)
      {
         const int percentageConstant = 100;

         decimal? kpiAchievement = null;
         if (achievement != null)
         {
            decimal achievementValue = achievement.Value;
            // Met means achievement <operator> target, for example 85 >= 80 for distribution.
            if (CheckTargetOperator(targetOperator, achievementValue, targetValue))
            {
               // Example: distribution 90 against target 80 scores 100 under NotAllowed and 90 /
               // 80 * 100 = 112.5 under GraduallyDecline.
               switch (recalculationKpiOverAchievementType)
               {
                  case RecalculationKpiOverAchievementType.NotAllowed:
                     kpiAchievement = percentageConstant;
                     break;

                  case RecalculationKpiOverAchievementType.GraduallyDecline:
                     kpiAchievement = GetGraduallyDeclineKpiAchievement(targetOperator, achievementType, achievementValue, targetValue);
                     break;

                  case RecalculationKpiOverAchievementType.DefineLevels:
                     kpiAchievement = GetDefineLevelsKpiAchievement(targetValue, targetLevelValues, targetOperator, achievementValue);
                     break;
               }
            }
            else
            {
               // Example: distribution 60 against target 80 scores 0 under Binary and 60 / 80 *
               // 100 = 75 under GraduallyDecline.
               switch (recalculationKpiAchievementType)
               {
                  case RecalculationKpiAchievementType.Binary:
                     kpiAchievement = 0;
                     break;

                  case RecalculationKpiAchievementType.GraduallyDecline:
                     kpiAchievement = GetGraduallyDeclineKpiAchievement(targetOperator, achievementType, achievementValue, targetValue);
                     break;

                  case RecalculationKpiAchievementType.DefineLevels:
                     kpiAchievement = GetDefineLevelsKpiAchievement(targetValue, targetLevelValues, targetOperator, achievementValue);
                     break;
               }
            }
         }
         return kpiAchievement;
      }

      /// <summary>
      /// Proportional score. For greater-type operators it is achievement over target. For
      /// less-type operators it is inverted: percentage targets below 100 use the remaining
      /// distance to 100, and the rest use target over achievement. Divisors are floored at 0.01 to
      /// avoid division by zero. Any other operator, or an achievement type other than Percentage
      /// or Absolute, yields 0.
      /// </summary>
      private decimal GetGraduallyDeclineKpiAchievement(TargetOperator targetOperator, AchievementType achievementType, decimal achievementValue, decimal targetValue)
      {
         const int percentageConstant = 100;

         decimal result = 0;
         if (targetOperator == TargetOperator.GreaterThan ||
            targetOperator == TargetOperator.GreaterThanOrEqual)
         {
            // Negative achievements score 0. A target of 0 or below acts as 0.01, so a small
            // positive achievement already scores very high: 1 / 0.01 * 100 = 10000.
            result = achievementValue < 0 ? 0 : (achievementValue / System.Math.Max(targetValue, 0.01m) * percentageConstant);
         }
         else if (targetOperator == TargetOperator.LessThan ||
                  targetOperator == TargetOperator.LessThanOrEqual)
         {
            if (achievementType.Equals(AchievementType.Percentage))
            {
               // For targets below 100, 100 - targetValue is positive, so the division below is
               // defined.
               if (targetValue < 100)
               {
                  // Achievements above 100 leave the score at 0.
                  if (achievementValue <= 100)
                  {
                     // Example: target 10 and achievement 5 give 95 / 90 * 100, about 105.6;
                     // achievement 100 gives 0.
                     result = ((100 - achievementValue) / (100 - targetValue) * percentageConstant);
                  }
               }
               else
               {
                  // Targets of 100 or more: target over achievement, so target 100 and achievement
                  // 50 give 200.
                  result = (targetValue / (System.Math.Max(achievementValue, 0.01m)) * percentageConstant);
               }
            }
            else if (achievementType.Equals(AchievementType.Absolute))
            {
               // Absolute less-type targets: target 5 and achievement 10 give 50. An achievement
               // of 0 is floored to 0.01, giving target * 10000.
               result = targetValue / (System.Math.Max(achievementValue, 0.01m)) * percentageConstant;
            }
         }
         return result;
      }

      /// <summary>
      /// Level-based score. An achievement equal to the target scores 100. Otherwise the score
      /// comes from the first level, in the order the dictionary yields its entries, whose key
      /// satisfies the operator against the achievement, or 0 if none does. Example: levels {90:
      /// 80, 70: 50}, operator &gt;= and achievement 75: 90 fails, 70 passes, score 50. The
      /// caller's entry order decides the winner when several levels match.
      /// </summary>
      private decimal GetDefineLevelsKpiAchievement(decimal targetValue, Dictionary<decimal, decimal> targetLevelValues, TargetOperator targetOperator, decimal achievementValue)
      {
         decimal result = 0;
         // Exact decimal comparison, done before the levels, so hitting the target exactly gives
         // 100 whatever the levels say.
         if (targetValue == achievementValue)
         {
            result = 100;
         }
         else
         {
            foreach (var item in targetLevelValues)
            {
               // Achievement on the left and level key on the right, the same orientation as the
               // target check in GetKpiAchievement.
               if (CheckTargetOperator(targetOperator, achievementValue, item.Key))
               {
                  result = item.Value;
                  break;
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Checks, for the whole customer regardless of category, whether a latest answer with a row
      /// of the given answer type exists.
      /// </summary>
      private bool ExistAnswer(MonitoringQuestionDataType monitoringQuestionDataType)
      {
         // The answer counts as present when the scalar result has a value.
         return DatabaseContext.Current.Database.ExecuteScalar<int?>(CalculateKeyPerformaceIndicatorRepository.ExistsAnswerStatement, true,
                   new DbIntParameter("questionDataType", (int)monitoringQuestionDataType),
                   new DbIntParameter("customerId", _storeRating.Customer.CustomerInternalId)).HasValue;
      }

      /// <summary>
      /// Evaluates value1 &lt;operator&gt; value2. An operator with no case returns false, which
      /// GetKpiAchievement treats as a missed target and DefineLevels as a non-matching level.
      /// </summary>
      private bool CheckTargetOperator(TargetOperator targetOperator, decimal value1, decimal value2)
      {
         bool result = false;
         switch (targetOperator)
         {
            case TargetOperator.LessThan:
               result = value1 < value2;
               break;

            case TargetOperator.LessThanOrEqual:
               result = value1 <= value2;
               break;

            case TargetOperator.GreaterThan:
               result = value1 > value2;
               break;

            case TargetOperator.GreaterThanOrEqual:
               result = value1 >= value2;
               break;
         }
         return result;
      }

      #endregion
   }
}

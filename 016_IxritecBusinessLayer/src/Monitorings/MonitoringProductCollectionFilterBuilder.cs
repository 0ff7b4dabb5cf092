/*
 * Builds the SQL conditions that narrow the product list shown inside a monitoring, on top of a
 * primary-key filter builder base. Each public Filter* method does one of two things. Some add a
 * Filter (SQL text plus DbParameters) right away through AddFilter. Others only record a flag,
 * search text or statement, which SetParametersForFilter later turns into filters once a customer,
 * sales team and answer object are known. The SQL fragments begin with "and" and name Product,
 * TemporaryMonitoringAvailableProducts, TemporaryMonitoringAnswer and
 * TemporaryMonitoringAnswerRows without defining them, so the outer query must expose those names.
 * Question-specific fragments hold % macros, which are replaced with a suffix built from the data
 * type and id so that filters on several questions get distinct parameter names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.StaticColumns;
using Ixritec.BusinessLayer.Products.Filters;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Monitorings
{
  /// <summary>
  /// Collects monitoring product filters as SQL text and parameters. It relies on the base class's
  /// AddFilter, GetFilters and primary-key members to store them. The conditions join to the answer
  /// tables by GuID and ProductID of the current TemporaryMonitoringAvailableProducts row.
  /// </summary>
  public class MonitoringProductCollectionFilterBuilder : BusinessObjectCollectionPrimaryKeyFilterBuilder<int> 
  {
    /// <summary>
    /// Keeps a product in either of two cases. The first is when the monitoring still has a visible
    /// question of one of the thirteen listed answer types for which this product has neither
    /// Answer nor AutomaticAnswer. The second is when the self-lookup on GuID and ProductID finds
    /// nothing, as it does when ProductID is null. A subquestion is visible only when SQLite's
    /// like(pattern, text, escape) finds %PARENT_ANSWER%, then =( and the parent's quoted answer,
    /// in its condition. For example, a parent answer of 1 builds %\%PARENT_ANSWER\%%=%('1'%. A
    /// null parent answer turns the whole pattern into null, so that subquestion does not count.
    /// </summary>
    internal const string OnlyAtLeastOneUnansweredStatement = @"
      and (   exists ( 
                             select 1
                             from MonitoringDefRow as MonitoringDefRowMain
                             join MonitoringDef on MonitoringDef.MTD_ID = MonitoringDefRowMain.MTD_ID 
                             left outer join MonitoringDefRow as MonitoringDefRowSuper 
                                          on MonitoringDefRowSuper.MTD_ID = MonitoringDefRowMain.MTD_ID 
                                         and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRowMain.MTDR_SuperID 
                             join TemporaryMonitoringAnswer 
                               on TemporaryMonitoringAnswer.MonitoringID = MonitoringDef.MTD_ID 
                              and TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID 
                             left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                                          on TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAnswer.GuID 
                                         and TmpMonitoringAnswerRows.QuestionId =  MonitoringDefRowMain.MTDR_ID 
                                         and TmpMonitoringAnswerRows.ProductID =  Product.PRD_ID 
                             left outer join TemporaryMonitoringAnswerRows as ParentAnswer 
                                          on ParentAnswer.GuID = TemporaryMonitoringAnswer.GuID 
                                          and ParentAnswer.QuestionId =  MonitoringDefRowSuper.MTDR_ID 
                                          and ParentAnswer.ProductID =  Product.PRD_ID 
                             where MonitoringDefRowMain.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice) 
                               and ( MonitoringDefRowSuper.MTDR_ID is null 
                                     or 
                                    like('%\%PARENT_ANSWER\%%=%(''' || coalesce(ParentAnswer.Answer, ParentAnswer.AutomaticAnswer) || '''%',MonitoringDefRowMain.MTDR_Condition, '\')
                                   ) 
                               and coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) is null  ) 
           or not exists (select 1 
                          from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                          left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                        on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                       and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                          where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
                            and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID)                    
          )";

    /// <summary>
    /// Opposite of the statement above: no visible question of the listed types is left without an
    /// answer for this product, and the product has its own row in
    /// TemporaryMonitoringAvailableProducts. A null ProductID fails that self-lookup. The left join
    /// onto answer rows in the second subquery does not change whether a row exists, so when the
    /// monitoring has no questions of the listed types, every product with a row passes.
    /// </summary>
    private const string OnlyAllAnsweredStatement =
        @"
      and (    
               not exists ( 
                             select 1
                             from MonitoringDefRow as MonitoringDefRowMain
                             join MonitoringDef on MonitoringDef.MTD_ID = MonitoringDefRowMain.MTD_ID 
                             left outer join MonitoringDefRow as MonitoringDefRowSuper 
                                          on MonitoringDefRowSuper.MTD_ID = MonitoringDefRowMain.MTD_ID 
                                         and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRowMain.MTDR_SuperID 
                             join TemporaryMonitoringAnswer 
                               on TemporaryMonitoringAnswer.MonitoringID = MonitoringDef.MTD_ID 
                              and TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID 
                             left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                                          on TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAnswer.GuID 
                                         and TmpMonitoringAnswerRows.QuestionId =  MonitoringDefRowMain.MTDR_ID 
                                         and TmpMonitoringAnswerRows.ProductID =  Product.PRD_ID 
                             left outer join TemporaryMonitoringAnswerRows as ParentAnswer 
                                          on ParentAnswer.GuID = TemporaryMonitoringAnswer.GuID 
                                          and ParentAnswer.QuestionId =  MonitoringDefRowSuper.MTDR_ID 
                                          and ParentAnswer.ProductID =  Product.PRD_ID 
                             where MonitoringDefRowMain.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice) 
                               and ( MonitoringDefRowSuper.MTDR_ID is null 
                                     or 
                                    like('%\%PARENT_ANSWER\%%=%(''' || coalesce(ParentAnswer.Answer, ParentAnswer.AutomaticAnswer) || '''%',MonitoringDefRowMain.MTDR_Condition, '\')
                                   ) 
                               and coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) is null  ) 
               and exists (select 1 
                        from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                        left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                     on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                    and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                        where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
                         and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID)                    
          )";

    /// <summary>
    /// Keeps products in any of three cases: fully answered in the sense of
    /// OnlyAllAnsweredStatement, without a single non-null answer, or whose GuID has no
    /// available-product rows at all. A product that has some answered and some open visible
    /// questions fails every branch. For example, two visible top-level questions, one answered '1'
    /// and one blank, make the unanswered test true and the answered test true, so the product is
    /// dropped.
    /// </summary>
    private const string WithoutPartiallyAnsweredQuestions =
        @"
      and (    (
               not exists ( 
                             select 1
                             from MonitoringDefRow as MonitoringDefRowMain
                             join MonitoringDef on MonitoringDef.MTD_ID = MonitoringDefRowMain.MTD_ID 
                             left outer join MonitoringDefRow as MonitoringDefRowSuper 
                                          on MonitoringDefRowSuper.MTD_ID = MonitoringDefRowMain.MTD_ID 
                                         and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRowMain.MTDR_SuperID 
                             join TemporaryMonitoringAnswer 
                               on TemporaryMonitoringAnswer.MonitoringID = MonitoringDef.MTD_ID 
                              and TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID 
                             left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                                          on TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAnswer.GuID 
                                         and TmpMonitoringAnswerRows.QuestionId =  MonitoringDefRowMain.MTDR_ID 
                                         and TmpMonitoringAnswerRows.ProductID =  Product.PRD_ID 
                             left outer join TemporaryMonitoringAnswerRows as ParentAnswer 
                                          on ParentAnswer.GuID = TemporaryMonitoringAnswer.GuID 
                                          and ParentAnswer.QuestionId =  MonitoringDefRowSuper.MTDR_ID 
                                          and ParentAnswer.ProductID =  Product.PRD_ID 
                             where MonitoringDefRowMain.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice) 
                               and ( MonitoringDefRowSuper.MTDR_ID is null 
                                     or 
                                    like('%\%PARENT_ANSWER\%%=%(''' || coalesce(ParentAnswer.Answer, ParentAnswer.AutomaticAnswer) || '''%',MonitoringDefRowMain.MTDR_Condition, '\')
                                   ) 
                               and coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) is null  ) 
               and exists (select 1 
                        from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                        left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                     on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                    and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                        where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
                         and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID))
            or (
            not exists (select 1 
                           from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                        on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                       and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                          where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
                            and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                            and coalesce(TmpMonitoringAnswerRow.Answer, TmpMonitoringAnswerRow.AutomaticAnswer) is not null)
            or not exists (select 1 
                           from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                        on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                       and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                          where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID))                     
          )";

    /// <summary>
    /// Keeps products with no answer row whose Answer or AutomaticAnswer is non-null, matched on
    /// GuID and ProductID. An answer row that exists with both columns null still counts as not
    /// answered. The second branch keeps the row when its GuID has no available-product rows at
    /// all.
    /// </summary>
    private const string OnlyNotAnsweredStatement =
        @"
      and (    
            not exists (select 1 
                           from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                        on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                       and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                          where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
                            and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                            and coalesce(TmpMonitoringAnswerRow.Answer, TmpMonitoringAnswerRow.AutomaticAnswer) is not null)
            or not exists (select 1 
                           from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                        on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                       and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                          where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID)                  
          )";

    /// <summary>
    /// Keeps a product as soon as any of its answer rows for this GuID has a non-null Answer or
    /// AutomaticAnswer. It needs no answer-type parameters, because it never reads
    /// MonitoringDefRow.
    /// </summary>
    private const string OnlyAtLeastOneAnsweredStatement =
        @"
      and exists (select 1 
             from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
             left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                          on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                         and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
            where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
              and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID
              and coalesce(TmpMonitoringAnswerRow.Answer, TmpMonitoringAnswerRow.AutomaticAnswer) is not null) ";

    private const string PartiallyAnsweredStatement =
        @"
      and (   
           exists ( 
                             select 1
                             from MonitoringDefRow as MonitoringDefRowMain
                             join MonitoringDef on MonitoringDef.MTD_ID = MonitoringDefRowMain.MTD_ID 
                             left outer join MonitoringDefRow as MonitoringDefRowSuper 
                                          on MonitoringDefRowSuper.MTD_ID = MonitoringDefRowMain.MTD_ID 
                                         and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRowMain.MTDR_SuperID 
                             join TemporaryMonitoringAnswer 
                               on TemporaryMonitoringAnswer.MonitoringID = MonitoringDef.MTD_ID 
                              and TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID 
                             left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                                          on TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAnswer.GuID 
                                         and TmpMonitoringAnswerRows.QuestionId =  MonitoringDefRowMain.MTDR_ID 
                                         and TmpMonitoringAnswerRows.ProductID =  Product.PRD_ID 
                             left outer join TemporaryMonitoringAnswerRows as ParentAnswer 
                                          on ParentAnswer.GuID = TemporaryMonitoringAnswer.GuID 
                                          and ParentAnswer.QuestionId =  MonitoringDefRowSuper.MTDR_ID 
                                          and ParentAnswer.ProductID =  Product.PRD_ID 
                             where MonitoringDefRowMain.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice) 
                               and ( MonitoringDefRowSuper.MTDR_ID is null 
                                     or 
                                    like('%\%PARENT_ANSWER\%%=%(''' || coalesce(ParentAnswer.Answer, ParentAnswer.AutomaticAnswer) || '''%',MonitoringDefRowMain.MTDR_Condition, '\')
                                   ) 
                               and coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) is null  ) 
           and exists (select 1 
                          from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                          left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                        on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                       and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                          where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
                            and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                            and coalesce(TmpMonitoringAnswerRow.Answer, TmpMonitoringAnswerRow.AutomaticAnswer) is not null)                    
          )";

    private const string UnansweredQuestionsSelectStatement =
        @"
                             select 1
                             from MonitoringDefRow as MonitoringDefRowMain
                             join MonitoringDef on MonitoringDef.MTD_ID = MonitoringDefRowMain.MTD_ID 
                             left outer join MonitoringDefRow as MonitoringDefRowSuper 
                                          on MonitoringDefRowSuper.MTD_ID = MonitoringDefRowMain.MTD_ID 
                                         and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRowMain.MTDR_SuperID 
                             join TemporaryMonitoringAnswer 
                               on TemporaryMonitoringAnswer.MonitoringID = MonitoringDef.MTD_ID 
                              and TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID 
                             left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                                          on TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAnswer.GuID 
                                         and TmpMonitoringAnswerRows.QuestionId =  MonitoringDefRowMain.MTDR_ID 
                                         and TmpMonitoringAnswerRows.ProductID =  Product.PRD_ID 
                             left outer join TemporaryMonitoringAnswerRows as ParentAnswer 
                                          on ParentAnswer.GuID = TemporaryMonitoringAnswer.GuID 
                                          and ParentAnswer.QuestionId =  MonitoringDefRowSuper.MTDR_ID 
                                          and ParentAnswer.ProductID =  Product.PRD_ID 
                             where MonitoringDefRowMain.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice) 
                               and ( MonitoringDefRowSuper.MTDR_ID is null 
                                     or 
                                    like('%\%PARENT_ANSWER\%%=%(''' || coalesce(ParentAnswer.Answer, ParentAnswer.AutomaticAnswer) || '''%',MonitoringDefRowMain.MTDR_Condition, '\')
                                   ) 
                               and coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) is null ";

    private const string OnlyAllAnsweredWhereCondition =
        @"
               not exists ( 
                             select 1
                             from MonitoringDefRow as MonitoringDefRowMain
                             join MonitoringDef on MonitoringDef.MTD_ID = MonitoringDefRowMain.MTD_ID 
                             left outer join MonitoringDefRow as MonitoringDefRowSuper 
                                          on MonitoringDefRowSuper.MTD_ID = MonitoringDefRowMain.MTD_ID 
                                         and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRowMain.MTDR_SuperID 
                             join TemporaryMonitoringAnswer 
                               on TemporaryMonitoringAnswer.MonitoringID = MonitoringDef.MTD_ID 
                              and TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID 
                             left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                                          on TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAnswer.GuID 
                                         and TmpMonitoringAnswerRows.QuestionId =  MonitoringDefRowMain.MTDR_ID 
                                         and TmpMonitoringAnswerRows.ProductID =  Product.PRD_ID 
                             left outer join TemporaryMonitoringAnswerRows as ParentAnswer 
                                          on ParentAnswer.GuID = TemporaryMonitoringAnswer.GuID 
                                          and ParentAnswer.QuestionId =  MonitoringDefRowSuper.MTDR_ID 
                                          and ParentAnswer.ProductID =  Product.PRD_ID 
                             where MonitoringDefRowMain.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice) 
                               and ( MonitoringDefRowSuper.MTDR_ID is null 
                                     or 
                                    like('%\%PARENT_ANSWER\%%=%(''' || coalesce(ParentAnswer.Answer, ParentAnswer.AutomaticAnswer) || '''%',MonitoringDefRowMain.MTDR_Condition, '\')
                                   ) 
                               and coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) is null  ) 
               and exists (select 1 
                        from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                        left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                     on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                    and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                        where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
                         and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID)";

    /// <summary>
    /// The condition of OnlyNotAnsweredStatement without the leading "and" and outer parentheses.
    /// Its or has no grouping of its own, so it must be parenthesised when combined with and.
    /// </summary>
    private const string OnlyNotAnsweredWhereCondition =
        @"
            not exists (select 1 
                           from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                        on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                       and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                          where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
                            and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                            and coalesce(TmpMonitoringAnswerRow.Answer, TmpMonitoringAnswerRow.AutomaticAnswer) is not null)
            or not exists (select 1 
                           from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                        on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                       and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                          where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID)";

    private const string PartiallyAnsweredWhereCondition =
        @"
           exists ( 
                             select 1
                             from MonitoringDefRow as MonitoringDefRowMain
                             join MonitoringDef on MonitoringDef.MTD_ID = MonitoringDefRowMain.MTD_ID 
                             left outer join MonitoringDefRow as MonitoringDefRowSuper 
                                          on MonitoringDefRowSuper.MTD_ID = MonitoringDefRowMain.MTD_ID 
                                         and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRowMain.MTDR_SuperID 
                             join TemporaryMonitoringAnswer 
                               on TemporaryMonitoringAnswer.MonitoringID = MonitoringDef.MTD_ID 
                              and TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID 
                             left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                                          on TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAnswer.GuID 
                                         and TmpMonitoringAnswerRows.QuestionId =  MonitoringDefRowMain.MTDR_ID 
                                         and TmpMonitoringAnswerRows.ProductID =  Product.PRD_ID 
                             left outer join TemporaryMonitoringAnswerRows as ParentAnswer 
                                          on ParentAnswer.GuID = TemporaryMonitoringAnswer.GuID 
                                          and ParentAnswer.QuestionId =  MonitoringDefRowSuper.MTDR_ID 
                                          and ParentAnswer.ProductID =  Product.PRD_ID 
                             where MonitoringDefRowMain.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice) 
                               and ( MonitoringDefRowSuper.MTDR_ID is null 
                                     or 
                                    like('%\%PARENT_ANSWER\%%=%(''' || coalesce(ParentAnswer.Answer, ParentAnswer.AutomaticAnswer) || '''%',MonitoringDefRowMain.MTDR_Condition, '\')
                                   ) 
                               and coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) is null  ) 
           and exists (select 1 
                          from TemporaryMonitoringAvailableProducts as TmpMonitoringAvaiProducts
                          left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow
                                        on TmpMonitoringAnswerRow.GuID = TmpMonitoringAvaiProducts.GuID
                                       and TmpMonitoringAnswerRow.ProductID = TmpMonitoringAvaiProducts.ProductID
                          where TmpMonitoringAvaiProducts.GuID = TemporaryMonitoringAvailableProducts.GuID
                            and TmpMonitoringAvaiProducts.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                            and coalesce(TmpMonitoringAnswerRow.Answer, TmpMonitoringAnswerRow.AutomaticAnswer) is not null)";

    private const string OnlyProductFromCodelist1Statement =
        @"
         and Product.PRD_CL1 is @cl_key1 ";

    /// <summary>
    /// Same IS comparison for the second product codelist column.
    /// </summary>
    private const string OnlyProductFromCodelist2Statement =
        @"
         and Product.PRD_CL2 is @cl_key2 ";

    private const string OnlyProductFromCodelist3Statement =
        @"
         and Product.PRD_CL3 is @cl_key3 ";

    private const string OnlyProductFromCodelist4Statement =
        @"
         and Product.PRD_CL4 is @cl_key4 ";

    private const string OnlyProductFromCodelist5Statement =
        @"
         and Product.PRD_CL5 is @cl_key5 ";

    private const string OnlyProductFromCodelist6Statement =
        @"
         and Product.PRD_CL6 is @cl_key6 ";

    private const string OnlyProductFromCodelist7Statement =
        @"
         and Product.PRD_CL7 is @cl_key7 ";

    private const string OnlyProductFromCodelist8Statement =
        @"
         and Product.PRD_CL8 is @cl_key8 ";

    private const string OnlyProductFromCodelist9Statement =
        @"
         and Product.PRD_CL9 is @cl_key9 ";

    private const string OnlyProductFromCodelist10Statement =
        @"
         and Product.PRD_CL10 is @cl_key10 ";

    /// <summary>
    /// Same IS comparison for the eleventh column. Every codelist filter uses a fixed parameter
    /// name, so each codelist can appear once per builder without a name clash.
    /// </summary>
    private const string OnlyProductFromCodelist11Statement =
        @"
         and Product.PRD_CL11 is @cl_key11 ";

    private const string OnlyProductFromCodelist12Statement =
        @"
         and Product.PRD_CL12 is @cl_key12 ";

    /// <summary>
    /// Keeps products listed directly on the given hierarchy node, or belonging to a product group
    /// assigned to that node, as of the current date. date() drops the time part, so a range ending
    /// today still matches, and a null ValidFrom or ValidTill leaves that side open. For groups,
    /// the GroupDefinition bounds are also coalesced to the current date, so a null GRP_Till gives
    /// today &gt;= today and passes.
    /// </summary>
    private const string OnlyProductsInListingStatement =
        @"
         and (   (Product.PRD_ID in (select ListingRow2Hierarchy.PRD_ID
                                       from ListingRow2Hierarchy
                                      where (    ListingRow2Hierarchy.HIE_ID = @lr2HieId
                                             and ListingRow2Hierarchy.HIN_ID = @lr2HinId
                                            )
                                        and (   ListingRow2Hierarchy.LR2H_VALIDFROM is NULL
                                             or date(ListingRow2Hierarchy.LR2H_VALIDFROM) <= date(@lr2CurrentDateTime)
                                            )
                                        and (   ListingRow2Hierarchy.LR2H_VALIDTILL is NULL
                                             or date(ListingRow2Hierarchy.LR2H_VALIDTILL) >= date(@lr2CurrentDateTime)
                                            ))
                 )
              or (Product.PRD_ID in (select ProdGroup.PRD_ID
                                       from ProdGroup2Hierarchy
                                            join ProdGroup
                                              on ProdGroup.GRP_ID = ProdGroup2Hierarchy.GRP_ID
                                            join GroupDefinition 
                                              on GroupDefinition.GRP_ID = ProdGroup.GRP_ID
                                      where (    ProdGroup2Hierarchy.HIE_ID = @lr2HieId
                                             and ProdGroup2Hierarchy.HIN_ID = @lr2HinId
                                            )
                                        and (   ProdGroup2Hierarchy.PG2H_ValidFrom is NULL
                                              or date(ProdGroup2Hierarchy.PG2H_ValidFrom) <= date(@lr2CurrentDateTime)
                                            )
                                        and (   ProdGroup2Hierarchy.PG2H_ValidTill is NULL
                                             or date(ProdGroup2Hierarchy.PG2H_ValidTill) >= date(@lr2CurrentDateTime)
                                            )
                                        and Coalesce(date(GroupDefinition.GRP_From), date(@lr2CurrentDateTime)) <= date(@lr2CurrentDateTime) 
                                        and Coalesce(date(GroupDefinition.GRP_Till), date(@lr2CurrentDateTime)) >= date(@lr2CurrentDateTime))
                 )
             )";

    /// <summary>
    /// Same open-ended date window as the listing statement, but only over direct product links in
    /// Prod2Hierarchy for the given hierarchy and node. distinct only removes duplicate ids inside
    /// the subquery and does not change which products match.
    /// </summary>
    private const string OnlyProductsInMinimumMustListStatement =
        @"
         and Product.PRD_ID in (select distinct Prod2Hierarchy.PRD_ID
                             from Prod2Hierarchy
                            where (    Prod2Hierarchy.HIE_ID = @p2hHieId
                                   and Prod2Hierarchy.HIN_ID = @p2hHinId
                                  )
                              and (   Prod2Hierarchy.P2H_ValidFrom is NULL
                                   or date(Prod2Hierarchy.P2H_ValidFrom) <= date(@p2hCurrentDateTime)
                                  )
                              and (   Prod2Hierarchy.P2H_ValidTill is NULL
                                   or date(Prod2Hierarchy.P2H_ValidTill) >= date(@p2hCurrentDateTime)
                                  ))";

    private const string OnlyNewProductStatement =
        @"
         and ((Product.PRD_Flags & @flagNewProduct) = @flagNewProduct)";

    private const string OnlyNotNewProductStatement =
        @"
         and ((Product.PRD_Flags & @flagNewProduct) = 0)";

    private const string PrefixMonitoringAnswerParameters = "%MACROQUESTIONTYPE%";

    /// <summary>
    /// Placeholder at the end of an answer-row subquery, where an extra condition on Answer or
    /// AutomaticAnswer is spliced in. It is replaced with one of the comparison or null-test
    /// constants below.
    /// </summary>
    private const string PrefixOnlyAnswer = "%MACROONLYANSWER%";

    /// <summary>
    /// Placeholder inside an in (...) list, filled by GetOneFromManyQuestionStatement with quoted
    /// option ids.
    /// </summary>
    private const string AnswersMacro = "%ANSWERSMACRO%";


    /// <summary>
    /// Leading "and" used by CreateFilterStatementWithOrOperator when only one of its two
    /// conditions is present.
    /// </summary>
    private const string AndOperator =
        @"
         and ";

    private const string OnlyProductsFromMonitoringAnswerWithAnswerWithoutOperatorStatement =
        @"exists (select 1 
                     from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow 
                     where TmpMonitoringAnswerRow.GuID = TemporaryMonitoringAvailableProducts.GuID
                       and TmpMonitoringAnswerRow.QuestionID = @questionId%MACROQUESTIONTYPE%                       
                       and TmpMonitoringAnswerRow.ProductID = TemporaryMonitoringAvailableProducts.ProductID%MACROONLYANSWER%)";

    private const string OnlyProductsFromMonitoringAnswerWithAnswerStatement =
        @"
         and exists (select 1 
                     from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow 
                     where TmpMonitoringAnswerRow.GuID = TemporaryMonitoringAvailableProducts.GuID
                       and TmpMonitoringAnswerRow.QuestionID = @questionId%MACROQUESTIONTYPE%                       
                       and TmpMonitoringAnswerRow.ProductID = TemporaryMonitoringAvailableProducts.ProductID%MACROONLYANSWER%)";

    /// <summary>
    /// Compares only the manually entered Answer column; an AutomaticAnswer alone never matches.
    /// </summary>
    private const string OnlyProductsFromMonitoringAnswerWithOnlyAnswerStatement =
        @"
         and TmpMonitoringAnswerRow.Answer = @answer%MACROQUESTIONTYPE%";

    /// <summary>
    /// Compares only AutomaticAnswer; a manual Answer alone never matches.
    /// </summary>
    private const string OnlyProductsFromMonitoringAnswerWithOnlyAutomaticAnswerStatement =
        @"
         and TmpMonitoringAnswerRow.AutomaticAnswer = @answer%MACROQUESTIONTYPE%";


    /// <summary>
    /// Prefers Answer and falls back to AutomaticAnswer when Answer is null. For example, Answer
    /// null and AutomaticAnswer '1' compares '1', while Answer '0' and AutomaticAnswer '1' compares
    /// '0'.
    /// </summary>
    private const string OnlyProductsFromMonitoringAnswerWithOnlyAnswerBeforeAutomaticAnswerStatement =
        @"
         and coalesce(TmpMonitoringAnswerRow.Answer, TmpMonitoringAnswerRow.AutomaticAnswer) = @answer%MACROQUESTIONTYPE%";

    /// <summary>
    /// Reverse preference: AutomaticAnswer wins when present. For example, Answer '0' and
    /// AutomaticAnswer '1' compares '1'.
    /// </summary>
    private const string OnlyProductsFromMonitoringAnswerWithOnlyAutomaticAnswerBeforeAnswerStatement =
        @"
         and coalesce(TmpMonitoringAnswerRow.AutomaticAnswer, TmpMonitoringAnswerRow.Answer) = @answer%MACROQUESTIONTYPE%";

    /// <summary>
    /// Set form of the Answer-before-AutomaticAnswer comparison. The values come from
    /// %ANSWERSMACRO% as inline literals, not from a parameter.
    /// </summary>
    private const string OnlyProductsFromMonitoringAnswerWithOnlyAnswersBeforeAutomaticAnswersStatement =
        @"
         and coalesce(TmpMonitoringAnswerRow.Answer, TmpMonitoringAnswerRow.AutomaticAnswer) in (%ANSWERSMACRO%)";

    private const string OnlyProductsFromMonitoringAnswerWithoutAnswerStatement =
        @"
         and (not exists(select 1 
                     from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow 
                     where TmpMonitoringAnswerRow.GuID = TemporaryMonitoringAvailableProducts.GuID
                       and TmpMonitoringAnswerRow.QuestionID = @questionId%MACROQUESTIONTYPE%                       
                       and TmpMonitoringAnswerRow.ProductID = TemporaryMonitoringAvailableProducts.ProductID)
               or Exists (select 1 
                     from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRow 
                     where TmpMonitoringAnswerRow.GuID = TemporaryMonitoringAvailableProducts.GuID
                       and TmpMonitoringAnswerRow.QuestionID = @questionId%MACROQUESTIONTYPE%                       
                       and TmpMonitoringAnswerRow.ProductID = TemporaryMonitoringAvailableProducts.ProductID%MACROONLYANSWER%)
               )";

    /// <summary>
    /// Null test on Answer only, so a row holding only an AutomaticAnswer still counts as
    /// unanswered.
    /// </summary>
    private const string OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerStatement =
        @"
         and TmpMonitoringAnswerRow.Answer is null";

    /// <summary>
    /// Null test on AutomaticAnswer only, so a row holding only a manual Answer still counts as
    /// unanswered.
    /// </summary>
    private const string OnlyProductsFromMonitoringAnswerWithoutOnlyAutomaticAnswerStatement =
        @"
         and TmpMonitoringAnswerRow.AutomaticAnswer is null";

    /// <summary>
    /// Both columns must be null, which is the same result for either coalesce order.
    /// </summary>
    private const string OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerAndAutomaticAnswerStatement =
        @"
         and coalesce(TmpMonitoringAnswerRow.Answer, TmpMonitoringAnswerRow.AutomaticAnswer) is null";

    /// <summary>
    /// Answered test for one question, without a leading "and", so it can go inside an OR group. An
    /// answer row must exist and Answer or AutomaticAnswer must be non-null.
    /// </summary>
    private const string OnlyAnsweredByMonitoringQuestionWithoutOperatorStatement =
        @"exists (select 1 from TemporaryMonitoringAnswerRows where QuestionID = @questionId%MACROQUESTIONTYPE%
                          and TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                          and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID                  
                          and coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) is not null)";

    /// <summary>
    /// Same answered test with a leading "and", for use on its own.
    /// </summary>
    private const string OnlyAnsweredByMonitoringQuestionStatement =
        @"
         and  exists (select 1 from TemporaryMonitoringAnswerRows where QuestionID = @questionId%MACROQUESTIONTYPE%
                          and TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                          and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID                  
                          and coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) is not null)";

    /// <summary>
    /// Not-answered test without a leading "and": either no answer row for the question, or a row
    /// with both Answer and AutomaticAnswer null. Its own outer parentheses keep the or grouped
    /// when it is combined with other conditions.
    /// </summary>
    private const string OnlyNotAnsweredByMonitoringQuestionWithoutOperatorStatement =
        @"(not exists (select 1 from TemporaryMonitoringAnswerRows
                                 where TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                                   and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                                   and TemporaryMonitoringAnswerRows.QuestionID = @questionId%MACROQUESTIONTYPE%)
          or exists (select 1 from TemporaryMonitoringAnswerRows
                                 where TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                                   and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                                   and TemporaryMonitoringAnswerRows.QuestionID = @questionId%MACROQUESTIONTYPE%
                                   and TemporaryMonitoringAnswerRows.Answer is null
                                   and TemporaryMonitoringAnswerRows.AutomaticAnswer is null))";

    /// <summary>
    /// Same not-answered test with a leading "and", for use on its own.
    /// </summary>
    private const string OnlyNotAnsweredByMonitoringQuestionStatement =
        @"
         and (not exists (select 1 from TemporaryMonitoringAnswerRows
                                 where TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                                   and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                                   and TemporaryMonitoringAnswerRows.QuestionID = @questionId%MACROQUESTIONTYPE%)
          or exists (select 1 from TemporaryMonitoringAnswerRows
                                 where TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                                   and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                                   and TemporaryMonitoringAnswerRows.QuestionID = @questionId%MACROQUESTIONTYPE%
                                   and TemporaryMonitoringAnswerRows.Answer is null
                                   and TemporaryMonitoringAnswerRows.AutomaticAnswer is null))";

    /// <summary>
    /// Direct match on the product's own PRC_ID. FilterProductsWhereCategoryIs instead delegates to
    /// CategoryProductsFilter with the category's IdPath.
    /// </summary>
    private const string OnlyCategoryProductsStatement =
        @"
         and Product.PRC_ID = @productCategoryId";

    /// <summary>
    /// Keeps products linked to the given brand node in the brand hierarchy on the current date. A
    /// null validity bound is open, and date() ignores the time of day.
    /// </summary>
    private const string OnlyBrandProductsStatement =
        @"
         and exists (select 1 
                     from Prod2Hierarchy
                     where Prod2Hierarchy.HIE_ID = @brandHierarchyId
                           and Prod2Hierarchy.HIN_ID = @productBrandId
                           and Prod2Hierarchy.PRD_ID = Product.PRD_ID
                           and (Prod2Hierarchy.P2H_ValidFrom is NULL or date(Prod2Hierarchy.P2H_ValidFrom) <= date(@currentDateTime))
                           and (Prod2Hierarchy.P2H_ValidTill is NULL or date(Prod2Hierarchy.P2H_ValidTill) >= date(@currentDateTime)))";

    private const string OnlyNoBrandProductsStatement =
        @"
         and not exists (select 1 
                         from Prod2Hierarchy
                              join Hierarchy
                                 on Prod2Hierarchy.HIE_ID = Hierarchy.HIE_ID
                                    and Hierarchy.HIE_IntType = @brandIntType
                         where Prod2Hierarchy.PRD_ID = Product.PRD_ID
                               and (Prod2Hierarchy.P2H_ValidFrom is NULL or date(Prod2Hierarchy.P2H_ValidFrom) <= date(@currentDateTime))
                               and (Prod2Hierarchy.P2H_ValidTill is NULL or date(Prod2Hierarchy.P2H_ValidTill) >= date(@currentDateTime)))";

    /// <summary>
    /// Keeps only rows whose available-products entry carries a product id.
    /// </summary>
    private const string OnlyMonitoringProductsInMonitoringStatement =
        @"
         and TemporaryMonitoringAvailableProducts.ProductId is not null ";

    /// <summary>
    /// Keeps products flagged InitializedProduct = 1 in the available-products table.
    /// </summary>
    private const string OnlyInitialMonitoringProductsStatement =
        @"
         and TemporaryMonitoringAvailableProducts.InitializedProduct = 1";

    /// <summary>
    /// Keeps products flagged InProductList = 1. It is added by SetParametersForFilter, not at the
    /// moment FilterProductListMonitoringProducts is called.
    /// </summary>
    private const string OnlyProductListMonitoringProductsStatement =
        @"
         and TemporaryMonitoringAvailableProducts.InProductList = 1";

    /// <summary>
    /// Union of the two states below: rows not in the product list, or rows without a product id.
    /// </summary>
    private const string OnlyAdditionalMonitoringProductsStatement =
        @"
         and (   (TemporaryMonitoringAvailableProducts.InProductList = 0)
              or (TemporaryMonitoringAvailableProducts.ProductId is null))";

    /// <summary>
    /// Additional products that already have a product id but are not in the product list.
    /// </summary>
    private const string OnlyAdditionalAddedMonitoringProductsStatement =
        @"
         and TemporaryMonitoringAvailableProducts.InProductList = 0";

    /// <summary>
    /// Additional products whose available-products row has no product id.
    /// </summary>
    private const string OnlyAdditionalNotAddedMonitoringProductsStatement =
        @"
         and TemporaryMonitoringAvailableProducts.ProductId is null";

    private const string OnlyProductsWithTargetStatement =
        @"
         and exists (select 1 from TemporaryMonitoringAnswerRows 
                     where TemporaryMonitoringAnswerRows.QuestionID = @questionIdWithTarget
                       and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                       and TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                       and TemporaryMonitoringAnswerRows.TargetDescription is not null 
                       and TemporaryMonitoringAnswerRows.TargetValue is not null 
                       and TemporaryMonitoringAnswerRows.TargetValue > cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as integer))";

    /// <summary>
    /// Keeps products that have a ProductST row for the given sales team with every bit of the
    /// highlight flag set.
    /// </summary>
    private const string OnlyHighlightedProductStatement =
        @"
         and Exists (select 1 
                     from ProductST 
                     where ProductST.PRD_ID = Product.PRD_ID
                       and ProductST.ST_ID = @HighlightedsalesTeamId
                       and (ProductST.PST_Flags & @flagHighlightedProduct) = @flagHighlightedProduct)";

    /// <summary>
    /// Negation of the highlighted test for the given sales team. A product with no ProductST row
    /// for that team also passes.
    /// </summary>
    private const string OnlyNonHighlightedProductStatement =
        @"
         and not Exists (select 1 
                           from ProductST 
                          where ProductST.PRD_ID = Product.PRD_ID
                            and ProductST.ST_ID = @NonHighlightedsalesTeamId
                            and (ProductST.PST_Flags & @flagNonHighlightedProduct) = @flagNonHighlightedProduct)";

    /// <summary>
    /// Keeps products that have at least one answer row with HasWarnings = 1 and, among
    /// MonitoringDefRow rows whose MTDR_Flags has its lowest bit set, no visible question still
    /// lacking both answers. A subquestion counts as visible only when its condition, with all
    /// spaces removed, equals " and  (%PARENT_ANSWER% = ('X') ) " with spaces removed, where X is
    /// the parent's answer. For example, parent answer 1 gives and(%PARENT_ANSWER%=('1')). Unlike
    /// the like() match above, the condition must have exactly this shape.
    /// </summary>
    private const string OnlyWarningsValidationResultStatement =
                                @" and (   (exists(select 1 from TemporaryMonitoringAnswerRows 
                                                                                  where TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                                                                                    and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                                                                                    and TemporaryMonitoringAnswerRows.HasWarnings = 1)) 
                                                                           and
                                                                              (not exists(
         select 1
           from TemporaryMonitoringAnswer
           join MonitoringDefRow
             on MonitoringDefRow.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
            and (MonitoringDefRow.MTDR_Flags & 1) = 1
left outer join TemporaryMonitoringAnswerRows
             on TemporaryMonitoringAnswerRows.Guid = TemporaryMonitoringAvailableProducts.GuID
            and TemporaryMonitoringAnswerRows.QuestionId = MonitoringDefRow.MTDR_ID 
            and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
left outer join MonitoringDefRow as MonitoringDefRowSuper
             on MonitoringDefRowSuper.MTD_ID = MonitoringDefRow.MTD_ID
            and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRow.MTDR_SuperID
left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
             on TmpMonitoringAnswerRows.Guid = TemporaryMonitoringAvailableProducts.GuID
            and TmpMonitoringAnswerRows.QuestionId = MonitoringDefRowSuper.MTDR_ID 
            and TmpMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
          where TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID
            and TemporaryMonitoringAnswerRows.Answer is null
            and TemporaryMonitoringAnswerRows.AutomaticAnswer is null
            and (    MonitoringDefRowSuper.MTDR_ID is null
                 or
                     replace(MonitoringDefRow.MTDR_Condition, ' ', '') = replace(' and  (%PARENT_ANSWER% = (''' || coalesce(TmpMonitoringAnswerRows.Answer,TmpMonitoringAnswerRows.AutomaticAnswer) || ''') ) ', ' ', '')
                ))))";

    /// <summary>
    /// Unlike the warnings variant, an open flagged question is enough on its own here. A product
    /// passes if any answer row has HasErrors = 1, or if a flagged visible question has neither
    /// Answer nor AutomaticAnswer.
    /// </summary>
    private const string OnlyErrorsValidationResultStatement =
                                @" and (   (exists(select 1 from TemporaryMonitoringAnswerRows 
                                                                                     where TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                                                                                       and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                                                                                       and TemporaryMonitoringAnswerRows.HasErrors = 1))
                                                                         or
                                                                            (exists(
         select 1
           from TemporaryMonitoringAnswer
           join MonitoringDefRow
             on MonitoringDefRow.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
            and (MonitoringDefRow.MTDR_Flags & 1) = 1
left outer join TemporaryMonitoringAnswerRows
             on TemporaryMonitoringAnswerRows.Guid = TemporaryMonitoringAvailableProducts.GuID
            and TemporaryMonitoringAnswerRows.QuestionId = MonitoringDefRow.MTDR_ID 
            and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
left outer join MonitoringDefRow as MonitoringDefRowSuper
             on MonitoringDefRowSuper.MTD_ID = MonitoringDefRow.MTD_ID
            and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRow.MTDR_SuperID
left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
             on TmpMonitoringAnswerRows.Guid = TemporaryMonitoringAvailableProducts.GuID
            and TmpMonitoringAnswerRows.QuestionId = MonitoringDefRowSuper.MTDR_ID 
            and TmpMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
          where TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID
            and TemporaryMonitoringAnswerRows.Answer is null
            and TemporaryMonitoringAnswerRows.AutomaticAnswer is null
            and (    MonitoringDefRowSuper.MTDR_ID is null
                 or
                     replace(MonitoringDefRow.MTDR_Condition, ' ', '') = replace(' and  (%PARENT_ANSWER% = (''' || coalesce(TmpMonitoringAnswerRows.Answer,TmpMonitoringAnswerRows.AutomaticAnswer) || ''') ) ', ' ', '')
                ))))";

    /// <summary>
    /// Same as the errors variant, except that its first branch also accepts HasWarnings = 1 next
    /// to HasErrors = 1.
    /// </summary>
    private const string OnlyErrorsOrWarningsValidationResultStatement =
                                       @" and (   (exists(select 1 from TemporaryMonitoringAnswerRows 
                                                                                               where TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                                                                                                 and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                                                                                                 and (TemporaryMonitoringAnswerRows.HasWarnings = 1
                                                                                                      or TemporaryMonitoringAnswerRows.HasErrors = 1)))
                                                                                   or
                                                                                      (exists(
         select 1
           from TemporaryMonitoringAnswer
           join MonitoringDefRow
             on MonitoringDefRow.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
            and (MonitoringDefRow.MTDR_Flags & 1) = 1
left outer join TemporaryMonitoringAnswerRows
             on TemporaryMonitoringAnswerRows.Guid = TemporaryMonitoringAvailableProducts.GuID
            and TemporaryMonitoringAnswerRows.QuestionId = MonitoringDefRow.MTDR_ID 
            and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
left outer join MonitoringDefRow as MonitoringDefRowSuper
             on MonitoringDefRowSuper.MTD_ID = MonitoringDefRow.MTD_ID
            and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRow.MTDR_SuperID
left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
             on TmpMonitoringAnswerRows.Guid = TemporaryMonitoringAvailableProducts.GuID
            and TmpMonitoringAnswerRows.QuestionId = MonitoringDefRowSuper.MTDR_ID 
            and TmpMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
          where TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID
            and TemporaryMonitoringAnswerRows.Answer is null
            and TemporaryMonitoringAnswerRows.AutomaticAnswer is null
            and (    MonitoringDefRowSuper.MTDR_ID is null
                 or
                     replace(MonitoringDefRow.MTDR_Condition, ' ', '') = replace(' and  (%PARENT_ANSWER% = (''' || coalesce(TmpMonitoringAnswerRows.Answer,TmpMonitoringAnswerRows.AutomaticAnswer) || ''') ) ', ' ', '')
                ))))";

    internal const string ProductMarkedActionStatement =
        @"
         (select 1
            from TemporaryMonitoringAnswer 
                 join MonitoringDefRow
                   on MonitoringDefRow.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
                  and MonitoringDefRow.MTDR_AnsType = @ansType
                  and MonitoringDefRow.MTDR_InitType = @actionColumnType
                 join TemporaryMonitoringActions
                   on TemporaryMonitoringActions.GuID = TemporaryMonitoringAvailableProducts.GuID
                  and TemporaryMonitoringActions.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                  and TemporaryMonitoringActions.ActionID = MonitoringDefRow.MTDR_ID
                  and TemporaryMonitoringActions.Marked = 1
           where TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID) ";

    /// <summary>
    /// Compares PRD_RealID with a string parameter; the column carries no table prefix.
    /// </summary>
    private const string OnlyProductWithIdStatement =
        " and PRD_RealID = @realId";

    /// <summary>
    /// Statements returned by TextStaticColumn.GetFilterStatement. They become filters only in
    /// SetParametersForFilter, where the customer and sales team parameters they are paired with
    /// are known.
    /// </summary>
    private readonly List<string> _textStaticColumnFilterStatements;

    /// <summary>
    /// Set by FilterListedMonitoringProducts; SetParametersForFilter turns it into a
    /// ListingProductFilter for the customer.
    /// </summary>
    private bool _isListedFilterApplied = false;
    /// <summary>
    /// Set by the parameterless FilterProductsOnMinimumMustList and acted on in
    /// SetParametersForFilter.
    /// </summary>
    private bool _isProductsOnMinimumMustListFilterApplied = false;
    /// <summary>
    /// Null means no full-text filter. Any non-null value, even an empty string, makes
    /// SetParametersForFilter add the search filter.
    /// </summary>
    private string _fullTextSearch;
    /// <summary>
    /// The highlight flags below are turned into ProductST filters for the sales team passed to
    /// SetParametersForFilter.
    /// </summary>
    private bool _onlyHighlightedProducts;
    private bool _onlyNonHighlightedProducts;
    /// <summary>
    /// Set by FilterProductListMonitoringProducts; it adds
    /// OnlyProductListMonitoringProductsStatement in SetParametersForFilter.
    /// </summary>
    private bool _filterProductListMonitoringProducts;
    /// <summary>
    /// Set by FilterOnlyNotListedMonitoringProducts. It is also passed to ListingProductFilter as
    /// its last argument.
    /// </summary>
    private bool _onlyNotListedProducts;

    public MonitoringProductCollectionFilterBuilder() 
    {
      _textStaticColumnFilterStatements = new List<string>();
    }

    /// <summary>
    /// Copies the filters and primary-key restrictions already added to the source builder.
    /// Deferred state is not copied: the flags, the full-text text and the collected
    /// text-static-column statements all start at their defaults here, so such requests must be
    /// made again on the copy.
    /// </summary>
    public MonitoringProductCollectionFilterBuilder(MonitoringProductCollectionFilterBuilder filterBuilder)
    {
      foreach (var filter in filterBuilder.GetFilters())
      {
        AddFilter(filter);
      }

      AddFilterPrimaryKeys(filterBuilder.WithoutPrimaryKeys, filterBuilder.OnlyPrimaryKeys);

      _textStaticColumnFilterStatements = new List<string>();
    }

    /// <summary>
    /// Adds at most one statement per call. The four cases built on the unanswered-question
    /// subquery also pass the thirteen answer-type parameters; AtLeastOneAnsweredQuestion and
    /// NoAnsweredQuestions pass none. Any other enum value adds nothing.
    /// </summary>
    public void  FilterMonitoringProductsByAnsweredStatus(MonitoringProductAnswerStatus answerStatus)
    {
      switch (answerStatus)
      {
        case MonitoringProductAnswerStatus.AllAnsweredQuestions:
          DbParameter[] answerTypeParameters = GetAvailableAnswerTypesParameters();
          
          AddFilter(new Filter(OnlyAllAnsweredStatement, answerTypeParameters));
          break;
        case MonitoringProductAnswerStatus.AtLeastOneAnsweredQuestion:
          AddFilter(new Filter(OnlyAtLeastOneAnsweredStatement));
          break;
        case MonitoringProductAnswerStatus.NoAnsweredQuestions:
          AddFilter(new Filter(OnlyNotAnsweredStatement));
          break;
        case MonitoringProductAnswerStatus.AtLeastOneNotAnsweredQuestion:
          DbParameter[] answerTypeParamters = GetAvailableAnswerTypesParameters();
          
          AddFilter(new Filter(OnlyAtLeastOneUnansweredStatement, answerTypeParamters));
          break;
        case MonitoringProductAnswerStatus.PartiallyAnsweredQuestions:
          DbParameter[] answerTypeParams = GetAvailableAnswerTypesParameters();

          AddFilter(new Filter(PartiallyAnsweredStatement, answerTypeParams));
          break;
        case MonitoringProductAnswerStatus.WithoutPartiallyAnsweredQuestions:
          DbParameter[] answerTypeParameterss = GetAvailableAnswerTypesParameters();

          AddFilter(new Filter(WithoutPartiallyAnsweredQuestions, answerTypeParameterss));
          break;
        default:
          return;
      }
    }

    private DbParameter[] GetAvailableAnswerTypesParameters()
    {
      return new DbParameter[]
               {
                 new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text),
                 new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal),
                 new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer),
                 new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical),
                 new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date),
                 new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany),
                 new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image),
                 new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                 new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                 new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
                 new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
                 new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance),
                 new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price)
               };
    }

    /// <summary>
    /// With isAnswered true, keeps products with a non-null Answer or AutomaticAnswer for the
    /// question. With false, keeps products with no answer row, or a row where both columns are
    /// null.
    /// </summary>
    public void FilterMonitoringProductsWhereAnswerIs(bool isAnswered, MonitoringQuestion monitoringQuestion)
    {
      // Suffix for the macro and the parameter name: the question's DataType text followed by its
      // internal id. For a question with id 42, the parameter is questionId, then the type text,
      // then 42.
      var filterParameter = monitoringQuestion.DataType + monitoringQuestion.MonitoringQuestionInternalId.ToString();

      if (isAnswered)
      {
        var newOnlyAnsweredStatement = OnlyAnsweredByMonitoringQuestionStatement
          .Replace(PrefixMonitoringAnswerParameters, filterParameter);

        AddFilter(new Filter(newOnlyAnsweredStatement,
          new DbIntParameter("questionId" + filterParameter, monitoringQuestion.MonitoringQuestionInternalId)));
      }
      else
      {
        var newOnlyNotAnsweredStatement = OnlyNotAnsweredByMonitoringQuestionStatement
          .Replace(PrefixMonitoringAnswerParameters, filterParameter);

        AddFilter(new Filter(newOnlyNotAnsweredStatement,
          new DbIntParameter("questionId" + filterParameter, monitoringQuestion.MonitoringQuestionInternalId)));
      }
    }

    /// <summary>
    /// The or-variant is used when both flags are set; when both are false, no filter is added.
    /// </summary>
    public void FilterMonitoringProductsByValidationStatus(bool productsWithWarnings, bool productsWithErrors)
    {
      if (productsWithWarnings & productsWithErrors)
      {
        AddFilter(new Filter(OnlyErrorsOrWarningsValidationResultStatement));
      }
      else if (productsWithWarnings)
      {
        AddFilter(new Filter(OnlyWarningsValidationResultStatement));
      }
      else if (productsWithErrors)
      {
        AddFilter(new Filter(OnlyErrorsValidationResultStatement));
      }
    }

    /// <summary>
    /// Keeps only available-product rows that carry a product id.
    /// </summary>
    public void FilterMonitoringProductsInMonitoring()
    {
      AddFilter(new Filter(OnlyMonitoringProductsInMonitoringStatement));
    }

    public void FilterInitialMonitoringProducts()
    {
      AddFilter(new Filter(OnlyInitialMonitoringProductsStatement));
    }

    /// <summary>
    /// Only records the request; the InProductList filter is added later in SetParametersForFilter.
    /// </summary>
    public void FilterProductListMonitoringProducts()
    {
      _filterProductListMonitoringProducts = true;
    }

    /// <summary>
    /// Keeps rows outside the product list or without a product id, i.e. both Added and NotAdded
    /// states at once.
    /// </summary>
    public void FilterAdditionalMonitoringProducts()
    {
      AddFilter(new Filter(OnlyAdditionalMonitoringProductsStatement));
    }

    /// <summary>
    /// Only NotAdded and Added add a filter; any other value of the state adds none.
    /// </summary>
    public void FilterAdditionalMonitoringProducts(AdditionalMonitoringProductState state)
    {
      switch (state)
      {
        case AdditionalMonitoringProductState.NotAdded:
          AddFilter(new Filter(OnlyAdditionalNotAddedMonitoringProductsStatement));
          break;
        case AdditionalMonitoringProductState.Added:
          AddFilter(new Filter(OnlyAdditionalAddedMonitoringProductsStatement));
          break;
      }
    }

    /// <summary>
    /// Throws ArgumentException when the item belongs to a codelist other than product codelist 1.
    /// A null item is accepted and, through IS, matches products with no value in PRD_CL1.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist1Is(CodelistItem codelist1Value)
    {
      if (codelist1Value != null && codelist1Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist1)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist1Statement, new DbIntParameter("cl_key1", codelist1Value?.CodelistItemInternalId)));
    }

    /// <summary>
    /// Same check and null rule as codelist 1, for codelist 2.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist2Is(CodelistItem codelist2Value)
    {
      if (codelist2Value != null && codelist2Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist2)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist2Statement, new DbIntParameter("cl_key2", codelist2Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 3.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist3Is(CodelistItem codelist3Value)
    {
      if (codelist3Value != null && codelist3Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist3)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist3Statement, new DbIntParameter("cl_key3", codelist3Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 4.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist4Is(CodelistItem codelist4Value)
    {
      if (codelist4Value != null && codelist4Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist4)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist4Statement, new DbIntParameter("cl_key4", codelist4Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 5.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist5Is(CodelistItem codelist5Value)
    {
      if (codelist5Value != null && codelist5Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist5)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist5Statement, new DbIntParameter("cl_key5", codelist5Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 6.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist6Is(CodelistItem codelist6Value)
    {
      if (codelist6Value != null && codelist6Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist6)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist6Statement, new DbIntParameter("cl_key6", codelist6Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 7.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist7Is(CodelistItem codelist7Value)
    {
      if (codelist7Value != null && codelist7Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist7)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist7Statement, new DbIntParameter("cl_key7", codelist7Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 8.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist8Is(CodelistItem codelist8Value)
    {
      if (codelist8Value != null && codelist8Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist8)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist8Statement, new DbIntParameter("cl_key8", codelist8Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 9.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist9Is(CodelistItem codelist9Value)
    {
      if (codelist9Value != null && codelist9Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist9)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist9Statement, new DbIntParameter("cl_key9", codelist9Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 10.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist10Is(CodelistItem codelist10Value)
    {
      if (codelist10Value != null && codelist10Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist10)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist10Statement, new DbIntParameter("cl_key10", codelist10Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 11.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist11Is(CodelistItem codelist11Value)
    {
      if (codelist11Value != null && codelist11Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist11)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist11Statement, new DbIntParameter("cl_key11", codelist11Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Same check and null rule, for codelist 12.
    /// </summary>
    public void FilterMonitoringProductsWhereCodelist12Is(CodelistItem codelist12Value)
    {
      if (codelist12Value != null && codelist12Value.CodelistInternalId != (int)CodelistItemId.ProductCodelist12)
      {
        throw new ArgumentException();
      }

      AddFilter(new Filter(OnlyProductFromCodelist12Statement, new DbIntParameter("cl_key12", codelist12Value?.CodelistItemInternalId))); 
    }

    /// <summary>
    /// Exact category match on PRC_ID; productCategory must not be null, since its id is read
    /// directly.
    /// </summary>
    public void FilterMonitoringProductsWhereCategoryIs(ProductCategory productCategory)
    {
      AddFilter(new Filter(OnlyCategoryProductsStatement, new DbIntParameter("productCategoryId", productCategory.ProductCategoryInternalId)));
    }

    /// <summary>
    /// CurrentDateTime.Instance.Get() is read once, when the filter is added, not when the query
    /// runs. The brand's hierarchy id and node id fill the two Prod2Hierarchy keys.
    /// </summary>
    public void FilterMonitoringProductsWhereBrandIs(ProductBrand productBrand)
    {
      AddFilter(new Filter(OnlyBrandProductsStatement, 
        new DbIntParameter("productBrandId", productBrand.ProductBrandInternalId), 
        new DbIntParameter("brandHierarchyId", productBrand.BrandHierarchyInternalId),
        new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));
    }

    /// <summary>
    /// Uses ProductBrand.IntType to find every brand hierarchy, together with the date read at call
    /// time.
    /// </summary>
    public void FilterMonitoringProductsWithoutBrand()
    {
      AddFilter(new Filter(OnlyNoBrandProductsStatement,
        new DbIntParameter("brandIntType", ProductBrand.IntType),
        new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));
    }

    /// <summary>
    /// Passes ProductId as the column name, unlike the other delegated filters here, which pass
    /// Product.PRD_ID.
    /// </summary>
    public void FilterMonitoringProductsWithBarcode(string barcode)
    {
      AddFilter(new BarcodeFilter(barcode, "ProductId"));
    }

    /// <summary>
    /// Only records the request; the listing filter needs the customer and sales team and is added
    /// in SetParametersForFilter.
    /// </summary>
    public void FilterListedMonitoringProducts()
    {
      _isListedFilterApplied = true;
    }

    /// <summary>
    /// Only records the request. SetParametersForFilter then builds the same ListingProductFilter
    /// in its not-listed form.
    /// </summary>
    public void FilterOnlyNotListedMonitoringProducts()
    {
      _onlyNotListedProducts = true;
    }

    /// <summary>
    /// Stores the text for SetParametersForFilter, which builds the filter through
    /// FullTextSearchProduct; a later call replaces an earlier text.
    /// </summary>
    public void FilterMonitoringProductsUsingFulltext(string searchText)
    {
      _fullTextSearch = searchText;
    }

    /// <summary>
    /// The listing id goes to the hierarchy parameter and the listing node id to the node parameter
    /// of OnlyProductsInListingStatement. The current date is read at call time.
    /// </summary>
    public void FilterProductsInListing(Listing listing)
    {
      AddFilter(new Filter(OnlyProductsInListingStatement,
                    new DbIntParameter("lr2HieId", listing.ListingInternalId),
                    new DbIntParameter("lr2HinId", listing.ListingNodeInternalId),
                    new DbDateParameter("lr2CurrentDateTime", CurrentDateTime.Instance.Get())));
    }

    /// <summary>
    /// The flag mask comes from Product.FlagNewProduct; the same parameter name is used by
    /// FilterNonNewProducts.
    /// </summary>
    public void FilterNewProducts()
    {
      AddFilter(new Filter(OnlyNewProductStatement,
                    new DbIntParameter("flagNewProduct", Product.FlagNewProduct)));
    }

    /// <summary>
    /// Uses the same flagNewProduct name as FilterNewProducts, so calling both on one builder
    /// passes two parameters with one name.
    /// </summary>
    public void FilterNonNewProducts()
    {
      AddFilter(new Filter(OnlyNotNewProductStatement,
                    new DbIntParameter("flagNewProduct", Product.FlagNewProduct)));
    }

    /// <summary>
    /// Deferred variant: the must list is taken from the customer in SetParametersForFilter. The
    /// overload taking a MinimumMustList filters immediately instead.
    /// </summary>
    public void FilterProductsOnMinimumMustList()
    {
      _isProductsOnMinimumMustListFilterApplied = true;
    }

    /// <summary>
    /// Passes only the campaign internal ids. Select is deferred, so campaigns is enumerated
    /// whenever CampaignProductFilter enumerates the ids.
    /// </summary>
    public void FilterProductsInCampaigns(IEnumerable<Campaign> campaigns)
    {
      AddFilter(new CampaignProductFilter(campaigns.Select(x => x.CampaignInternalId), "Product.PRD_ID"));
    }
    
    #region Filters for particular question

    /// <summary>
    /// Logical questions always compare the manual Answer column only, with no preference argument.
    /// </summary>
    public void FilterProductsWithAnswer(LogicalMonitoringQuestion question, bool? answer)
    {
      FilterProductsWithBoolAnswer(question, PreferedMonitoringAnswerType.OnlyAnswer, answer);
    }

    /// <summary>
    /// Out-of-stock questions let the caller choose which answer column, or which order of columns,
    /// is compared.
    /// </summary>
    public void FilterProductsWithAnswer(OutOfStockMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool? answer)
    {
      FilterProductsWithBoolAnswer(question, preferedMonitoringAnswerType, answer);
    }

    /// <summary>
    /// Distribution questions take the same column preference as out-of-stock questions.
    /// </summary>
    public void FilterProductsWithAnswer(DistributionMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool? answer)
    {
      FilterProductsWithBoolAnswer(question, preferedMonitoringAnswerType, answer);
    }


    /// <summary>
    /// The parameter name questionIdWithTarget carries no question suffix, so two target filters in
    /// one builder would share a parameter name.
    /// </summary>
    public void FilterProductsWithTargetException(FacingsMonitoringQuestion question)
    {
      var newOnlyAnsweredStatement = OnlyProductsWithTargetStatement;

      AddFilter(new Filter(newOnlyAnsweredStatement,
        new DbIntParameter("questionIdWithTarget", question.MonitoringQuestionInternalId)));
    }
    #endregion

    /// <summary>
    /// Delegates to CategoryProductsFilter with the category's IdPath.
    /// FilterMonitoringProductsWhereCategoryIs instead compares PRC_ID directly.
    /// </summary>
    public void FilterProductsWhereCategoryIs(ProductCategory productCategory)
    {
      AddFilter(new CategoryProductsFilter(productCategory.IdPath, "Product.PRD_ID"));
    }

    /// <summary>
    /// Delegates to BrandProductsFilter with the brand hierarchy id and IdPath, not to
    /// OnlyBrandProductsStatement.
    /// </summary>
    public void FilterProductsWhereBrandIs(ProductBrand productBrand)
    {
      AddFilter(new BrandProductsFilter(productBrand.BrandHierarchyInternalId, productBrand.IdPath, "Product.PRD_ID"));
    }

    /// <summary>
    /// Filters by every campaign in the given period on the given date, through
    /// CampaignProductFilter.
    /// </summary>
    public void FilterProductsInCampaignsWithSpecificDate(DateTime date, CampaignPeriod campaignPeriod)
    {
      AddFilter(new CampaignProductFilter(date, campaignPeriod, "Product.PRD_ID"));
    }

    /// <summary>
    /// Same as the overload above, but restricted to one campaign.
    /// </summary>
    public void FilterProductsInCampaignWithSpecificDate(Campaign campaign, DateTime date, CampaignPeriod campaignPeriod)
    {
      AddFilter(new CampaignProductFilter(campaign.CampaignInternalId, campaignPeriod, date, "Product.PRD_ID"));
    }

    /// <summary>
    /// Deferred: the sales team needed by the ProductST test is known only in
    /// SetParametersForFilter.
    /// </summary>
    public void FilterHighlightedProducts()
    {
      _onlyHighlightedProducts = true;
    }

    /// <summary>
    /// Deferred like FilterHighlightedProducts; both flags may be set together, and each then adds
    /// its own filter.
    /// </summary>
    public void FilterNonHighlightedProducts()
    {
      _onlyNonHighlightedProducts = true;
    }

    /// <summary>
    /// Immediate variant: the must-list hierarchy and node come from the argument, and the date is
    /// read at call time.
    /// </summary>
    public void FilterProductsOnMinimumMustList(MinimumMustList minimumMustList)
    {
      AddFilter(new Filter(OnlyProductsInMinimumMustListStatement,
                    new DbIntParameter("p2hHieId", minimumMustList.MinimumMustListInternalId),
                    new DbIntParameter("p2hHinId", minimumMustList.MinimumMustListNodeInternalId),
                    new DbDateParameter("p2hCurrentDateTime", CurrentDateTime.Instance.Get())));
    }
    #region WhereActionColumn
    
    public void FilterMonitoringProductsWithMarkedAction(ActionColumnType actionColumnType)
    {
      AddFilter(new Filter(@" and exists 
         (select 1
            from TemporaryMonitoringAnswer 
                 join MonitoringDefRow
                   on MonitoringDefRow.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
                  and MonitoringDefRow.MTDR_AnsType = @ansType
                  and MonitoringDefRow.MTDR_InitType = @actionColumnType
                 join TemporaryMonitoringActions
                   on TemporaryMonitoringActions.GuID = TemporaryMonitoringAvailableProducts.GuID
                  and TemporaryMonitoringActions.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                  and TemporaryMonitoringActions.ActionID = MonitoringDefRow.MTDR_ID
                  and TemporaryMonitoringActions.Marked = 1
           where TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID) ",
        new DbIntParameter("ansType", MonitoringQuestionCollection.ActionColumnType),
        new DbIntParameter("actionColumnType", (int)actionColumnType)));
    }

    /// <summary>
    /// Exact negation of the method above: products with no marked action of that action column
    /// type, including products with no action rows at all.
    /// </summary>
    public void FilterMonitoringProductsWithoutMarkedAction(ActionColumnType actionColumnType)
    {
      AddFilter(new Filter(@" and not exists 
         (select 1
            from TemporaryMonitoringAnswer 
                 join MonitoringDefRow
                   on MonitoringDefRow.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
                  and MonitoringDefRow.MTDR_AnsType = @ansType
                  and MonitoringDefRow.MTDR_InitType = @actionColumnType
                 join TemporaryMonitoringActions
                   on TemporaryMonitoringActions.GuID = TemporaryMonitoringAvailableProducts.GuID
                  and TemporaryMonitoringActions.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                  and TemporaryMonitoringActions.ActionID = MonitoringDefRow.MTDR_ID
                  and TemporaryMonitoringActions.Marked = 1
           where TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID) ",
        new DbIntParameter("ansType", MonitoringQuestionCollection.ActionColumnType),
        new DbIntParameter("actionColumnType", (int)actionColumnType)));
    }
    #endregion
    
    /// <summary>
    /// All four overloads turn the bool into the question's answer text through AnswerToString. The
    /// text is then matched against Answer first, with AutomaticAnswer as the fallback.
    /// </summary>
    public void FilterMonitoringProductsWithParticularAnswerToQuestion(LogicalMonitoringQuestion question, bool answer)
    {
      FilterByLogicalQuestionAnswer(question, question.AnswerToString(answer));
    }

    public void FilterMonitoringProductsWithParticularAnswerToQuestion(OutOfStockMonitoringQuestion question, bool answer)
    {
      FilterByLogicalQuestionAnswer(question, question.AnswerToString(answer));
    }

    public void FilterMonitoringProductsWithParticularAnswerToQuestion(DistributionMonitoringQuestion question, bool answer)
    {
      FilterByLogicalQuestionAnswer(question, question.AnswerToString(answer));
    }

    public void FilterMonitoringProductsWithParticularAnswerToQuestion(ShelfLevelComplianceMonitoringQuestion question, bool answer)
    {
      FilterByLogicalQuestionAnswer(question, question.AnswerToString(answer));
    }

    /// <summary>
    /// Adds an exact match on the product's PRD_RealID, passed as a string parameter.
    /// </summary>
    public void FilterMonitoringProductsWithId(string id)
    {
      AddFilter(new Filter(OnlyProductWithIdStatement,
          new DbStringParameter("realId", id)));
    }

    public void FilterMonitoringProductsWithParticularAnswerToQuestion(OneFromManyMonitoringQuestion question, IEnumerable<OneFromManyMonitoringQuestionOption> answer, bool? isAnswered)
    {
      string questionId = question.DataType + question.MonitoringQuestionInternalId.ToString();
      string oneFromManyStatement = GetOneFromManyQuestionStatement(answer, questionId);
      string isAnsweredStatement = GetAnsweredQuestionStatement(isAnswered, questionId);
      string filterStatement = null;

      filterStatement = CreateFilterStatementWithOrOperator(oneFromManyStatement, isAnsweredStatement);

      if (!string.IsNullOrEmpty(filterStatement))
      {
        AddFilter(new Filter(filterStatement, new DbIntParameter("questionId" + questionId, question.MonitoringQuestionInternalId))); 
      }
    }

    #region Filters for TextStaticColumns

    public void FilterMonitoringProductsWithParticularAnswerToTextStaticColumn(TextStaticColumn textStaticColumn, IEnumerable<CodelistItem> answer, bool? isAnswered)
    {
      // Option ids are turned into strings and handed to the column, which builds its own
      // statement. A null or empty result is dropped, and nothing reaches the filter list before
      // SetParametersForFilter.
      string[] answerIds = answer.Select(x => x.CodelistItemInternalId.ToString()).ToArray();
      string statement = textStaticColumn.GetFilterStatement(answerIds, isAnswered);

      if (!string.IsNullOrEmpty(statement))
      {
        _textStaticColumnFilterStatements.Add(statement);
      }
    }

    #endregion

    #region Filtering show products

    private void FilterByLogicalQuestionAnswer(MonitoringQuestion question, string answer)
    {
      string questionId = question.DataType + question.MonitoringQuestionInternalId.ToString();
      // %MACROONLYANSWER% is replaced first, because the spliced-in comparison contains
      // @answer%MACROQUESTIONTYPE%, which the second Replace then turns into the suffixed name.
      string answerStatement = OnlyProductsFromMonitoringAnswerWithAnswerStatement
        .Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAnswerBeforeAutomaticAnswerStatement)
        .Replace(PrefixMonitoringAnswerParameters, questionId);

      AddFilter(new Filter(answerStatement,
          new DbIntParameter("questionId" + questionId, question.MonitoringQuestionInternalId),
          new DbStringParameter("answer" + questionId, answer)
          ));
    }

    private void FilterProductsWithBoolAnswer(MonitoringQuestion monitoringQuestion, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool? answer)
    {
      // The suffix is the data type followed by the question id, so boolean filters on several
      // questions of the same data type keep distinct @questionId/@answer names.
      string questionIdText = monitoringQuestion.DataType + monitoringQuestion.MonitoringQuestionInternalId.ToString();

      // A concrete answer is matched against the column chosen by the preference, with true passed
      // as '1' and false as '0'.
      if (answer != null)
      {
        string answerStatement = string.Empty;

        // A preference outside these four cases leaves answerStatement empty, and the filter added
        // below then carries empty text.
        switch (preferedMonitoringAnswerType)
        {
          case PreferedMonitoringAnswerType.OnlyAnswer:
            answerStatement = OnlyProductsFromMonitoringAnswerWithAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAnswerStatement);
            break;
          case PreferedMonitoringAnswerType.OnlyAnswerFromDigitalMerchandising:
            answerStatement = OnlyProductsFromMonitoringAnswerWithAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAutomaticAnswerStatement);
            break;
          case PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising:
            answerStatement = OnlyProductsFromMonitoringAnswerWithAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAnswerBeforeAutomaticAnswerStatement);
            break;
          case PreferedMonitoringAnswerType.AnswerFromDigitalMerchandisingBeforeAnswer:
            answerStatement = OnlyProductsFromMonitoringAnswerWithAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAutomaticAnswerBeforeAnswerStatement);
            break;
        }
                

        // Done after the %MACROONLYANSWER% replacement, so the @answer name inside the spliced
        // fragment gets the suffix too.
        answerStatement = answerStatement.Replace(PrefixMonitoringAnswerParameters, questionIdText);

        AddFilter(new Filter(
          answerStatement, 
          new DbIntParameter("questionId" + questionIdText, monitoringQuestion.MonitoringQuestionInternalId), 
          new DbStringParameter("answer" + questionIdText, answer.Value ? "1" : "0")));
      }
      else
      {
        // A null answer means not answered: no answer row for the question, or a row whose
        // preferred column or columns are null. Both mixed orderings use the test on both columns,
        // because either coalesce is null only when both columns are.
        string answerStatement = string.Empty;

        switch (preferedMonitoringAnswerType)
        {
          case PreferedMonitoringAnswerType.OnlyAnswer:
            answerStatement = OnlyProductsFromMonitoringAnswerWithoutAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerStatement);
            break;
          case PreferedMonitoringAnswerType.OnlyAnswerFromDigitalMerchandising:
            answerStatement = OnlyProductsFromMonitoringAnswerWithoutAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithoutOnlyAutomaticAnswerStatement);
            break;
          case PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising:
            answerStatement = OnlyProductsFromMonitoringAnswerWithoutAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerAndAutomaticAnswerStatement);
            break;
          case PreferedMonitoringAnswerType.AnswerFromDigitalMerchandisingBeforeAnswer:
            answerStatement = OnlyProductsFromMonitoringAnswerWithoutAnswerStatement.Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithoutOnlyAnswerAndAutomaticAnswerStatement);
            break;
        }

        answerStatement = answerStatement.Replace(PrefixMonitoringAnswerParameters, questionIdText);

        // No @answer parameter here, because the null tests compare nothing.
        AddFilter(new Filter(
          answerStatement,
          new DbIntParameter("questionId" + questionIdText, monitoringQuestion.MonitoringQuestionInternalId)));
      }
    }

    /// <summary>
    /// Returns null for an empty option list, which CreateFilterStatementWithOrOperator treats as
    /// an absent condition.
    /// </summary>
    private static string GetOneFromManyQuestionStatement(IEnumerable<OneFromManyMonitoringQuestionOption> answer, string prefixQuestion)
    {
      string oneFromManyStatement = null;

      // Reuses the array when the caller passed one; otherwise it materializes the sequence once,
      // so Any and Select do not enumerate it twice.
      OneFromManyMonitoringQuestionOption[] oneFromManyOptionIds = answer as OneFromManyMonitoringQuestionOption[] ?? answer.ToArray();

      if (oneFromManyOptionIds.Any())
      {
        oneFromManyStatement = OnlyProductsFromMonitoringAnswerWithAnswerWithoutOperatorStatement
          .Replace(PrefixOnlyAnswer, OnlyProductsFromMonitoringAnswerWithOnlyAnswersBeforeAutomaticAnswersStatement)
          .Replace(PrefixMonitoringAnswerParameters, prefixQuestion);

        // Inlines each option id as a quoted string literal; for example, ids 3 and 7 become '3',
        // '7' inside the in list.
        oneFromManyStatement = oneFromManyStatement.Replace(AnswersMacro, string.Join(", ", oneFromManyOptionIds.Select(x => "'" + x.MonitoringQuestionOptionInternalId.ToString() + "'")));
      }

      return oneFromManyStatement;
    }

    /// <summary>
    /// Returns null when isAnswered is null. += on the null string yields just the appended text.
    /// </summary>
    private static string GetAnsweredQuestionStatement(bool? isAnswered, string prefixQuestion)
    {
      string isAnsweredStatement = null;

      if (isAnswered != null)
      {
        if (isAnswered.Value)
        {
          isAnsweredStatement += OnlyAnsweredByMonitoringQuestionWithoutOperatorStatement
            .Replace(PrefixMonitoringAnswerParameters, prefixQuestion);
        }
        else
        {
          isAnsweredStatement += OnlyNotAnsweredByMonitoringQuestionWithoutOperatorStatement
            .Replace(PrefixMonitoringAnswerParameters, prefixQuestion);
        }
      }

      return isAnsweredStatement;
    }

    /// <summary>
    /// Both present gives "and (s1 OR s2)", one present gives "and" plus that one, and neither
    /// gives null, which the caller treats as adding no filter.
    /// </summary>
    private static string CreateFilterStatementWithOrOperator(string statement1, string statement2)
    {
      string result = null;

      if (!string.IsNullOrEmpty(statement1) && !string.IsNullOrEmpty(statement2))
      {
        result = @"
         and (" + statement1 + " OR " + statement2 + ")";
      }
      else if (!string.IsNullOrEmpty(statement1) && string.IsNullOrEmpty(statement2))
      {
        result = AndOperator + statement1;
      }
      else if (string.IsNullOrEmpty(statement1) && !string.IsNullOrEmpty(statement2))
      {
        result = AndOperator + statement2;
      }

      return result;
    }

    #endregion

    /// <summary>
    /// Turns the deferred requests into filters once the customer, sales team and answer object are
    /// known. It must therefore run after every Filter* call that only sets a flag or stores text,
    /// and before the filters are used. The flags are not cleared, so a second call adds these
    /// filters again.
    /// </summary>
    internal void SetParametersForFilter(Customer customer, SalesTeam salesTeam, IMonitoringAnswerInternal monitoringAnswerInternal)
    {
      // The listed and not-listed requests share one ListingProductFilter. The last argument
      // selects the not-listed form, so when both flags are set, the not-listed form is used.
      if (_isListedFilterApplied || _onlyNotListedProducts)
      {
        // SetListedProductsForMonitorings(false) is called on the answer object before the listing
        // filter is added.
        monitoringAnswerInternal.SetListedProductsForMonitorings(false);
        AddFilter(new ListingProductFilter(customer.CustomerInternalId, "Product.PRD_ID", "C", new[] { salesTeam }, _onlyNotListedProducts));
      }

      
      if (_isProductsOnMinimumMustListFilterApplied)
      {
        // The insert for this customer runs before the must-list filter for the same customer and
        // sales team is added.
        MinimumMustListProducts.InsertMinimumMustListProducts(customer.CustomerInternalId);
        AddFilter(new MinimumMustListProductsFilter(customer.CustomerInternalId, new[] { salesTeam }, "Product.PRD_ID"));
      }

      if (_fullTextSearch != null)
      {
        // The filter comes from the shared FullTextSearchProduct instance and is keyed on
        // Product.PRD_ID, the customer and the sales team.
        FullTextSearchProduct productTable = FullTextSearchProduct.Instance;
        AddFilter(productTable.GetFilter(_fullTextSearch, "Product.PRD_ID", customer, salesTeam));
      }

      if (_onlyHighlightedProducts)
      {
        // The sales team from the argument fills the ProductST lookup, with
        // ProductSTData.FlagHighlighted as the mask.
        AddFilter(new Filter(OnlyHighlightedProductStatement,
            new DbIntParameter("HighlightedsalesTeamId", salesTeam.SalesTeamInternalId),
            new DbIntParameter("flagHighlightedProduct", ProductSTData.FlagHighlighted)));
      }

      if (_onlyNonHighlightedProducts)
      {
        // Uses the same FlagHighlighted value as the highlighted case, under different parameter
        // names, so both filters can be active at once without a name clash.
        AddFilter(new Filter(OnlyNonHighlightedProductStatement,
            new DbIntParameter("NonHighlightedsalesTeamId", salesTeam.SalesTeamInternalId),
            new DbIntParameter("flagNonHighlightedProduct", ProductSTData.FlagHighlighted)));
      }

      if (_filterProductListMonitoringProducts)
      {
        // The statement itself only tests InProductList; the customer id is attached as a
        // parameter.
        AddFilter(new Filter(OnlyProductListMonitoringProductsStatement,
            new DbIntParameter("customerIdProductList", customer.CustomerInternalId)));
      }

      if (_textStaticColumnFilterStatements.Any())
      {
        // The customer and sales team parameters are attached only to the first collected
        // statement. Each later statement gets an empty array, so each of the two names is
        // supplied once across all statements.
        DbParameter[] textStaticColumnFilterStatements = new DbParameter[]
          {
            new DbIntParameter("@textStaticColumnCusId", customer.CustomerInternalId),
            new DbIntParameter("@textStaticColumnStId", salesTeam.SalesTeamInternalId)
          };

        foreach (var textStaticColumnFilterStatement in _textStaticColumnFilterStatements)
        {
          AddFilter(new Filter(textStaticColumnFilterStatement, textStaticColumnFilterStatements));
          textStaticColumnFilterStatements = new DbParameter[]
          {
          };
        }
      }
    }
  }
}

/*
 * Holds, as constant SQL text, the statements that keep a monitoring answer in Temporary* tables
 * keyed by a session GuID and move it to and from the stored MonitoringAnsRow,
 * MonitoringAnsRowProdCat, MonitoringAnsRowBrandHierarchy and
 * MonitoringAnsRowProductClassification tables. A session fills
 * TemporaryMonitoringAvailableProducts and TemporaryMonitoringTargets, copies stored answers into
 * temporary rows, and derives automatic answers from constants, last answers, product, listing or
 * GenInfo fields, facings and calculations. Product answers are then rolled up into category,
 * brand and codelist rows, and saving copies the temporary rows back with update, delete and
 * insert statements for the same GuID. Many texts carry %...% tokens that must be replaced by
 * string substitution before execution, and fragments beginning with "and" only work when appended
 * to a base statement's where clause.
 */
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Monitorings.Repository;

namespace Ixritec.BusinessLayer.Monitorings
{
    using System;
    using System.Linq;
    using Repository;

    internal partial class MonitoringAnswerTemporaryStorage
    {
        /// <summary>
        /// Readonly, so it can only be assigned in a constructor of this partial class and keeps
        /// that value for the lifetime of the instance.
        /// </summary>
        private readonly MonitoringDefaultHierarchyType _monitoringDefaultHierarchyType;

        internal const int FacingsInitializationType = 6;
        internal const int LinearSpaceInitializationType = 7;
        internal const int CalculatedQuestionInitializationType = 8;
        internal const int LastAnswerHierarchyInitializationType = 1;
        /// <summary>
        /// Readonly dependency, fixed once the constructor has run.
        /// </summary>
        private readonly MonitoringTargetTypeToDbValueConvertor _monitoringTargetTypeToDbValueConvertor;

        /// <summary>
        /// Readonly dependency, fixed once the constructor has run; the SQL constants do not refer
        /// to it.
        /// </summary>
        private readonly MonitoringProductRepository _monitoringProductRepository;

        /// <summary>
        /// Token at the end of InitAnswersTmpMonitoringStatement and
        /// InitUpdateAllLinearSpaceAnswersTmpMonitoringRowFromFacings; it must be replaced by extra
        /// "and ..." conditions, or by nothing, before the text is run.
        /// </summary>
        private const string AdditionalWhereStatementMacro = "%AdditionalWhereStatementMacro%";
        /// <summary>
        /// Token inside InitAnswersTmpMonitoringStatement after the last left join; it is replaced
        /// by extra joins such as AdditionalJoinStatementMacroWithConstatInitStatement or
        /// InitAnswersTmpMonitoringRowAdditionalJoinForConditionalQuestionStatement, or by nothing.
        /// </summary>
        private const string AdditionalJoinStatementMacro = "%AdditionalJoinStatementMacro%";
        /// <summary>
        /// Token for the expression that yields an automatic answer; it sits in the select list of
        /// InitAnswersTmpMonitoringStatement and inside
        /// SelectAutomaticAnswerForCalculatedQuestionStatement and
        /// AutomaticAnswerStatementValidationStatement, so the same expression can be rounded,
        /// validated or inserted.
        /// </summary>
        private const string AutomaticAnswerInitStatementMacro = "%AutomaticAnswerInitStatementMacro%";
        /// <summary>
        /// Token in InsertTemporaryAnswerCategoryRowStatement right after the join on ProdCat,
        /// where InsertOnlyCategoryWithProductInMonitoring or InsertSpecificCategoryOnly can
        /// restrict which categories are joined.
        /// </summary>
        private const string InsertCategoryConditionMacro = "%InsertCategoryConditionMacro%";
        /// <summary>
        /// Total digit count used by SelectAutomaticAnswerForCalculatedQuestionStatement;
        /// subtracting the decimal places gives the largest allowed number of integer digits.
        /// </summary>
        private const string NumberOfDigitsMacro = "%NumberOfDigitsMacro%";
        /// <summary>
        /// Decimal places for rounding in SelectAutomaticAnswerForCalculatedQuestionStatement and
        /// for the length of the fractional part of the capped maximum value.
        /// </summary>
        private const string NumberOfDecimalPlacesMacro = "%NumberOfDecimalPlacesMacro%";
        /// <summary>
        /// Token inside AutomaticAnswerForHierarchiesStatement; the last-answer selects for
        /// categories, brands and classifications fit here because they refer to the
        /// MonitoringDefRow, ProdCat, Brand and Codelist aliases of the inserts that embed it.
        /// </summary>
        private const string AutomaticAnswerForHierarchiesMacro = "%AutomaticAnswerForHierarchiesMacro%";
        /// <summary>
        /// Token in each SelectLastAnswer* statement, to be replaced by the matching
        /// *FollowUserConditionStatement, which adds a USR_ID filter, or by nothing, which takes
        /// the latest answer of any user for the customer.
        /// </summary>
        private const string AutomaticAnswerForHierarchiesFollowUserMacro = "%AutomaticAnswerForHierarchiesFollowUserMacro%";

        /// <summary>
        /// Reads the manual answer of one temporary row. The three parameters together identify at
        /// most one row in the insert paths below, which check for an existing row first, so the
        /// result is one value, null, or no row when the product has no row for the question.
        /// </summary>
        private const string TmpMonitoringRowStatement = @"
         select TemporaryMonitoringAnswerRows.Answer
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId  
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerRows.ProductID = @productId";

        /// <summary>
        /// Same key as TmpMonitoringRowStatement, but reads the automatic answer, which the
        /// initialisation, history and facings statements fill separately from the manual answer.
        /// </summary>
        private const string TmpMonitoringRowAutomaticAnswerStatement = @"
         select TemporaryMonitoringAnswerRows.AutomaticAnswer
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId  
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerRows.ProductID = @productId";

        /// <summary>
        /// Same key as TmpMonitoringRowStatement; reads the user action, which
        /// UpdateTmpMonitoringRecalculateUserActionProductRowsFacingsStatement may clear when the
        /// facings target is no longer exceeded.
        /// </summary>
        private const string TmpMonitoringRowUserActionStatement = @"
         select TemporaryMonitoringAnswerRows.UserActionID
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId  
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerRows.ProductID = @productId";

        /// <summary>
        /// Same key as TmpMonitoringRowStatement; reads FacingOrientations, a column that only
        /// UpdateTmpMonitoringRowFacingOrientationsStatement writes in this class.
        /// </summary>
        private const string TmpMonitoringRowFacingOrientationsStatement = @"
         select TemporaryMonitoringAnswerRows.FacingOrientations
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId  
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerRows.ProductID = @productId";

        /// <summary>
        /// Updates FacingOrientations on an existing row only; if the product has no row for the
        /// question nothing changes, and no insert statement in this class writes the column.
        /// </summary>
        private const string UpdateTmpMonitoringRowFacingOrientationsStatement = @"
         update TemporaryMonitoringAnswerRows
            set FacingOrientations = @orientations
          where TemporaryMonitoringAnswerRows.GuID = @guId  
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerRows.ProductID = @productId";

        /// <summary>
        /// Sets the manual answer and photo data for every product row of the question in the
        /// session, because the where clause has no product filter. Appending
        /// UpdateTmpMonitoringRowConditionForProductStatement narrows it to one product. Updates
        /// only; a missing row is not created.
        /// </summary>
        private const string UpdateTmpMonitoringRowStatement = @"
         update TemporaryMonitoringAnswerRows 
            set Answer = @answer, PhotoUploaded = @isPhotoUploaded, PhotoCreatedAt = @lastPhotoModification
          where GuID = @guId  
            and QuestionID = @questionId";

        private const string SelectTemporaryMonitoringTargetsDescription =
            @"
         select TemporaryMonitoringTargets.Description
           from TemporaryMonitoringTargets
                join MonitoringTargetValuePRD
                  on MonitoringTargetValuePRD.MT_ID = TemporaryMonitoringTargets.MonitoringTargetId
                 and MonitoringTargetValuePRD.PRD_ID = @productId
          where TemporaryMonitoringTargets.GuID = @guId
            and TemporaryMonitoringTargets.Type = @MtFacings
            and exists (select 1
                          from MonitoringDefRow
                         where MonitoringDefRow.MTD_ID = @monitoringId
                           and MonitoringDefRow.MTDR_ID = @questionId
                           and MonitoringDefRow.MTDR_AnsType = @QFacings)
          order by MonitoringTargetValuePRD.MTTVPRD_TargetValue desc limit 1";

        /// <summary>
        /// Same join, filter and ordering as SelectTemporaryMonitoringTargetsDescription but
        /// returns the value itself, so in the example with targets 5 and 8 it yields 8. Both are
        /// embedded in the inserts below, so description and value always come from the same
        /// top-ranked target.
        /// </summary>
        private const string SelectTemporaryMonitoringTargetsTargetValue =
            @"
         select MonitoringTargetValuePRD.MTTVPRD_TargetValue
           from TemporaryMonitoringTargets
                join MonitoringTargetValuePRD
                  on MonitoringTargetValuePRD.MT_ID = TemporaryMonitoringTargets.MonitoringTargetId
                 and MonitoringTargetValuePRD.PRD_ID = @productId
          where TemporaryMonitoringTargets.GuID = @guId
            and TemporaryMonitoringTargets.Type = @MtFacings
            and exists (select 1
                          from MonitoringDefRow
                         where MonitoringDefRow.MTD_ID = @monitoringId
                           and MonitoringDefRow.MTDR_ID = @questionId
                           and MonitoringDefRow.MTDR_AnsType = @QFacings)
          order by MonitoringTargetValuePRD.MTTVPRD_TargetValue desc limit 1";

        private const string InsertTmpMonitoringRowStatement =
            @"
         insert into TemporaryMonitoringAnswerRows (
            GuID,
            QuestionID,
            ProductID,
            Answer,
            PhotoUploaded,
            PhotoCreatedAt,
            TargetDescription,
            TargetValue
         ) values (
            @guId,
            @questionId,
            @productId,
            @answer,
            @isPhotoUploaded,
            @lastPhotoModification,
            (" +
            SelectTemporaryMonitoringTargetsDescription + @"),
            (" +
            SelectTemporaryMonitoringTargetsTargetValue + "))";

        /// <summary>
        /// Inserts a row that carries only an automatic answer, leaving Answer, user action and
        /// photo columns null; target columns follow the same facings-only rule as
        /// InsertTmpMonitoringRowStatement.
        /// </summary>
        private const string InsertTmpMonitoringAutomaticAnswerRowStatement =
            @"
         insert into TemporaryMonitoringAnswerRows(
         GuID,
         QuestionID,
         ProductID,
         AutomaticAnswer,
         TargetDescription,
         TargetValue
         )
         values(
         @guId,
         @questionId,
         @productId,
         @automaticAnswer,
         (" +
            SelectTemporaryMonitoringTargetsDescription + @"),
         (" +
            SelectTemporaryMonitoringTargetsTargetValue + "))";

        /// <summary>
        /// Inserts a row that carries only the error and warning flags plus the facings target;
        /// internal, unlike the neighbouring insert texts, so it can be used outside this class
        /// within the assembly.
        /// </summary>
        internal const string InsertTmpMonitoringErrorsAndWarningsRowStatement =
            @"
         insert into TemporaryMonitoringAnswerRows(
         GuID,
         QuestionID,
         ProductID,
         HasErrors,
         HasWarnings,
         TargetDescription,
         TargetValue
         )
         values(
         @guId,
         @questionId,
         @productId,
         @hasErrors,
         @hasWarnings,
         (" +
            SelectTemporaryMonitoringTargetsDescription + @"),
         (" +
            SelectTemporaryMonitoringTargetsTargetValue + "))";

        /// <summary>
        /// Returns 1 only when the product belongs to the session's available products and has no
        /// temporary row yet for the question, otherwise 0, so it tells whether an insert is
        /// allowed. Example: an available product with an existing row gives 0; a product not in
        /// the available list gives 0 as well.
        /// </summary>
        private const string CheckProductInTemporaryMonitoringAnswerRowsStatement =
            @"
         select case when 
                      exists (select 1
                         from TemporaryMonitoringAvailableProducts
                         where TemporaryMonitoringAvailableProducts.GuID = @guId
                            and TemporaryMonitoringAvailableProducts.ProductID = @productId) 
                      and not exists (select 1
            from TemporaryMonitoringAnswerRows
           where TemporaryMonitoringAnswerRows.GuID = @guId
             and TemporaryMonitoringAnswerRows.QuestionID = @questionId
                                  and TemporaryMonitoringAnswerRows.ProductID = @productId)
               then 1 
               else 0 
               end";

        /// <summary>
        /// Returns 1 when the brand row for the question exists in the session and no row
        /// otherwise, so callers test for a result rather than for its value.
        /// </summary>
        private const string
            CheckBrandInTemporaryMonitoringBrandAnswerRowsStatement =
                @"
         select 1 
         from TemporaryMonitoringAnswerProductBrandRows
         where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
               and TemporaryMonitoringAnswerProductBrandRows.QuestionID = @questionId
               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = @hierarchyId
               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = @brandId";

        /// <summary>
        /// Existence check for a category row of a question in the session; yields 1 or no row at
        /// all.
        /// </summary>
        private const string
            CheckCategoryInTemporaryMonitoringCategoryAnswerRowsStatement =
                @"
         select 1 
         from TemporaryMonitoringAnswerProductCategoryRows
         where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
               and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId
               and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = @categoryId";

        /// <summary>
        /// Existence check for a classification row, keyed by both codelist id and key; yields 1 or
        /// no row.
        /// </summary>
        private const string
            CheckCodelistInTemporaryMonitoringClassificationAnswerRowsStatement =
                @"
         select 1 
         from TemporaryMonitoringAnswerProductClassificationRows
         where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
               and TemporaryMonitoringAnswerProductClassificationRows.QuestionID = @questionId
               and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = @codelistId
               and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = @codelistKey";

        /// <summary>
        /// Fragment for UpdateTmpMonitoringRowStatement, whose where clause ends without a product
        /// filter; appending this limits the update to one product.
        /// </summary>
        private const string UpdateTmpMonitoringRowConditionForProductStatement =
            @"
            and ProductId = @productId";

        /// <summary>
        /// A "QuestionId" filter fragment that begins with "and", so it only works appended to an
        /// existing where clause.
        /// </summary>
        private const string UpdateTmpMonitoringRowConditionForQuestionStatement =
            @"
            and QuestionId = @questionId";

        /// <summary>
        /// Overwrites only the automatic answer of one existing row; manual answer, targets and
        /// user action stay untouched, and a missing row is not created.
        /// </summary>
        private const string UpdateTmpMonitoringRowAutomaticAnswerStatement =
            @"
         update TemporaryMonitoringAnswerRows 
            set AutomaticAnswer = @automaticAnswer
          where GuID = @guId  
            and QuestionID = @questionId
            and ProductID = @productId";

        /// <summary>
        /// Sets the user action of one existing row; use InsertTmpMonitoringUserActionRowStatement
        /// when the row does not exist yet.
        /// </summary>
        private const string UpdateTmpMonitoringRowUserActionStatement =
            @"
         update TemporaryMonitoringAnswerRows 
            set UserActionID = @userActionID
          where GuID = @guId  
            and QuestionID = @questionId
            and ProductID = @productId";

        /// <summary>
        /// Inserts a row that holds only a user action, with the facings target filled in as in the
        /// other single-row inserts.
        /// </summary>
        private const string InsertTmpMonitoringUserActionRowStatement =
            @"
         insert into TemporaryMonitoringAnswerRows(
         GuID,
         QuestionID,
         ProductID,
         UserActionID,
         TargetDescription,
         TargetValue
         )
         values(
         @guId,
         @questionId,
         @productId,
         @userActionID,
         (" +
            SelectTemporaryMonitoringTargetsDescription + @"),
         (" +
            SelectTemporaryMonitoringTargetsTargetValue + "))";

        /// <summary>
        /// Inserts a row with key and facings target only, so a product can show its target before
        /// any answer is given.
        /// </summary>
        private const string InsertTmpMonitoringTargetRowStatement =
            @"
         insert into TemporaryMonitoringAnswerRows(
         GuID,
         QuestionID,
         ProductID,
         TargetDescription,
         TargetValue
         )
         values(
         @guId,
         @questionId,
         @productId,
         (" +
            SelectTemporaryMonitoringTargetsDescription + @"),
         (" +
            SelectTemporaryMonitoringTargetsTargetValue + "))";


        private const string InsertAllTmpMonitoringProductRowAnswersStatement =
            @"
         insert into TemporaryMonitoringAnswerRows(
            GuID,
            QuestionID,
            ProductID,
            Answer,
            AutomaticAnswer,
            UserActionID,
            TargetDescription,
            TargetValue,
            PhotoUploaded,
            PhotoCreatedAt
             )
          select 
            @guId,
            MonitoringAnsRow.MTDR_ID,
            MonitoringAnsRow.PRD_ID,
            (case when MonitoringAnsRow.MTAR_StorageFileName is null
               then MonitoringAnsRow.MTAR_Answer
               else MonitoringAnsRow.MTAR_StorageFileName
            end),
            MonitoringAnsRow.MTAR_AutomaticAnswer,
            MonitoringAnsRow.MTAR_UserAction,
            MonitoringAnsRow.MTAR_TargetDescription,
            MonitoringAnsRow.MTAR_TargetValue,
            MonitoringAnsRow.MTAR_PhotoUploaded,
            MonitoringAnsRow.MTAR_PhotoCreatedAt
           from MonitoringAnsRow
                join TemporaryMonitoringAvailableProducts
                  on TemporaryMonitoringAvailableProducts.GuID = @guId
                 and TemporaryMonitoringAvailableProducts.ProductID = MonitoringAnsRow.PRD_ID
          where MonitoringAnsRow.MTA_ID = @monitoringAnswerId";

        /// <summary>
        /// Appended to InsertAllTmpMonitoringProductRowAnswersStatement to copy only one product's
        /// stored rows.
        /// </summary>
        private const string MonitoringAnsRowProductConditionStatement =
            @"
         and MonitoringAnsRow.PRD_ID = @productId";

        /// <summary>
        /// Appended to InsertAllTmpMonitoringProductRowAnswersStatement to copy only one question's
        /// stored rows; both conditions can be combined.
        /// </summary>
        private const string MonitoringAnsRowQuestionConditionStatement =
            @"
         and MonitoringAnsRow.MTDR_ID = @questionId";


        private const string
            InsertAllTmpMonitoringProductRowAutomaticAnswersToAvauilableProductsStatement =
                @"
         insert into TemporaryMonitoringAvailableProducts (
            GuID,
            ProductID,
            InitializedProduct,
            InProductList,
            CategoryIdPath,
            BrandIdPath
         ) 
         select distinct @guId,
                MonitoringAnsRow.PRD_ID,
                @initPrd,
                @productList,
                MonitoringProdCat.PRC_IDPath,
                (select Brand.HIN_IDPath as HIN_IDPath
                  from Prod2Hierarchy
                                 join Hierarchy
                                   on Hierarchy.HIE_ID = Prod2Hierarchy.HIE_ID
                                      and Hierarchy.HIE_IntType = @brandHierarchyType
                                 join HierarchyNode as Brand
                                   on Brand.HIN_ID = Prod2Hierarchy.HIN_ID
                                      and Brand.HIE_ID = Hierarchy.HIE_ID
                  where Prod2Hierarchy.PRD_ID = Product.PRD_ID
                    and (date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDFROM is Null) 
                    and (date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDTILL is Null)
                  limit 1
                )
           from MonitoringAns
               join MonitoringAnsRow
                 on MonitoringAnsRow.MTA_ID = MonitoringAns.MTA_ID
                and MonitoringAnsRow.MTAR_AutomaticAnswer is not null
               join Product
                 on Product.PRD_ID = MonitoringAnsRow.PRD_ID
               join ProdCat as MonitoringProdCat
                 on MonitoringProdCat.PRC_ID = Product.PRC_ID            
               join MonitoringDefRow
                 on MonitoringDefRow.MTD_ID = MonitoringAns.MTD_ID
                and MonitoringDefRow.MTDR_ID = MonitoringAnsRow.MTDR_ID
                and MonitoringDefRow.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice) 
               left outer join TemporaryMonitoringAvailableProducts as TmpAvaiProducts
                 on TmpAvaiProducts.GuID = @guId
                and TmpAvaiProducts.ProductID = MonitoringAnsRow.PRD_ID
          where MonitoringAns.MTA_ID = @monitoringAnswerId
            and TmpAvaiProducts.ProductID is null";

        /// <summary>
        /// Inserts temporary rows for stored automatic answers that have no temporary row yet, with
        /// Answer null and stored targets copied. It does not check the available products, so it
        /// can create rows for products that
        /// InsertAllTmpMonitoringProductRowAutomaticAnswersToAvauilableProductsStatement has to
        /// register.
        /// </summary>
        private const string
            InsertAllTmpMonitoringProductRowAutomaticAnswersStatement =
                @"
         insert into TemporaryMonitoringAnswerRows (
            GuID,
            QuestionID, 
            ProductID,
            Answer,
            AutomaticAnswer,
            TargetDescription,
            TargetValue) 
         select @guId,
                MonitoringDefRow.MTDR_ID,
                MonitoringAnsRow.PRD_ID,
                null,
                MonitoringAnsRow.MTAR_AutomaticAnswer,
                MonitoringAnsRow.MTAR_TargetDescription,
                MonitoringAnsRow.MTAR_TargetValue
           from MonitoringAns
               join MonitoringAnsRow
                 on MonitoringAnsRow.MTA_ID = MonitoringAns.MTA_ID
                and MonitoringAnsRow.MTAR_AutomaticAnswer is not null        
               join MonitoringDefRow
                 on MonitoringDefRow.MTD_ID = MonitoringAns.MTD_ID
                and MonitoringDefRow.MTDR_ID = MonitoringAnsRow.MTDR_ID
                and MonitoringDefRow.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice) 
               left outer join TemporaryMonitoringAnswerRows
                 on TemporaryMonitoringAnswerRows.GuID = @guId
                and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID
                and TemporaryMonitoringAnswerRows.QuestionID = MonitoringDefRow.MTDR_ID
          where MonitoringAns.MTA_ID = @monitoringAnswerId
            and TemporaryMonitoringAnswerRows.ProductID is null";

        private const string
            UpdateAllTmpMonitoringProductRowAutomaticAnswersStatement =
                @"
         update TemporaryMonitoringAnswerRows 
            set AutomaticAnswer = (select case when (MonitoringDefRow.MTDR_AnsType = @QLinearSpace) 
                                            then coalesce(TmpMonitoringAnswerRows.AutomaticAnswer, MonitoringAnsRow.MTAR_AutomaticAnswer)
                                            else MonitoringAnsRow.MTAR_AutomaticAnswer
                                          end 
                                     from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
                                            left outer join MonitoringAns
                                              on MonitoringAns.MTA_ID = @monitoringAnswerId
                                            left outer join MonitoringDefRow
                                              on MonitoringDefRow.MTD_ID = MonitoringAns.MTD_ID
                                             and MonitoringDefRow.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                                            left outer join MonitoringAnsRow
                                              on MonitoringAnsRow.MTA_ID = MonitoringAns.MTA_ID
                                             and MonitoringAnsRow.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                                             and MonitoringAnsRow.PRD_ID = TemporaryMonitoringAnswerRows.ProductID
                                    where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAnswerRows.GuID
                                      and TmpMonitoringAnswerRows.QuestionID = TemporaryMonitoringAnswerRows.QuestionID
                                      and TmpMonitoringAnswerRows.ProductID = TemporaryMonitoringAnswerRows.ProductID
                                  ),
                TargetDescription = case when TargetDescription is not null
                                      then TargetDescription
                                      else (select MonitoringAnsRow.MTAR_TargetDescription
                                              from MonitoringAnsRow
                                             where MonitoringAnsRow.MTA_ID = @monitoringAnswerId
                                               and MonitoringAnsRow.MTDR_ID = QuestionID
                                               and MonitoringAnsRow.PRD_ID = ProductID)
                                    end,
                TargetValue = case when TargetValue is not null
                                then TargetValue
                                else (select MonitoringAnsRow.MTAR_TargetValue
                                        from MonitoringAnsRow
                                       where MonitoringAnsRow.MTA_ID = @monitoringAnswerId
                                         and MonitoringAnsRow.MTDR_ID = QuestionID
                                         and MonitoringAnsRow.PRD_ID = ProductID)
                              end
          where GuID = @guId";

        /// <summary>
        /// Recomputes the automatic answer of the facings-based linear-space question as product
        /// facing width times facings, taking the manual facings answer before the automatic one.
        /// Example: width 12.5 and 4 facings give 50; a missing width or facings count gives null.
        /// Only products whose facings row has no manual answer are touched, and only the first
        /// linear-space question with the facings init type (limit 1).
        /// </summary>
        private const string
            UpdateLinearSpaceAnswerFromFacingsAutomaticAnswersFacings =
                @"
           update TemporaryMonitoringAnswerRows
            set AutomaticAnswer = (select case when (Product.PRD_FacingWidth is null or coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer) is null)
                                          then null
                                          else (Product.PRD_FacingWidth * coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer))
                                          end as LinearSpace
                                   from TemporaryMonitoringAnswerRows as FacingAnswer
                                        join Product
                                             on Product.PRD_ID = FacingAnswer.ProductID
                                        join MonitoringDefRow
                                          on MonitoringDefRow.MTD_ID = @monitoringId 
                                         and MonitoringDefRow.MTDR_AnsType in (@QFacings)
                                  where FacingAnswer.GuID = @guId
                                    and FacingAnswer.QuestionID = MonitoringDefRow.MTDR_ID
                                    and FacingAnswer.ProductID = TemporaryMonitoringAnswerRows.ProductID
                                   )
         where TemporaryMonitoringAnswerRows.GuID = @guId
           and TemporaryMonitoringAnswerRows.QuestionID = 
               (select MonitoringDefRow.MTDR_ID
                  from MonitoringDefRow
                 where MonitoringDefRow.MTD_ID = @monitoringId 
                   and MonitoringDefRow.MTDR_AnsType = @linearSpaceQuestionType
                   and MonitoringDefRow.MTDR_InitType = @facingsInitializationType
                  limit 1)
           and exists(select 1 
                        from TemporaryMonitoringAnswerRows as FacingTemporaryMonitoringAnswerRows
                                 join MonitoringDefRow
                                   on MonitoringDefRow.MTD_ID = @monitoringId 
                                  and MonitoringDefRow.MTDR_AnsType in (@QFacings)
                       where FacingTemporaryMonitoringAnswerRows.GuID = @guId
                         and FacingTemporaryMonitoringAnswerRows.QuestionID = MonitoringDefRow.MTDR_ID
                         and FacingTemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAnswerRows.ProductID
                         and FacingTemporaryMonitoringAnswerRows.Answer is null) ";


        /// <summary>
        /// Init expression for constant answers: MTDR_InitParam is used as is, except for answer
        /// type 6, where it is used only when AdditionalJoinStatementMacroWithConstatInitStatement
        /// found a Codelist row with that key; otherwise the automatic answer is null.
        /// </summary>
        private const string InitAnswerWithConstantStatement =
            @" 
         (case when ((TemporaryMonitoringDefRow.MTDR_AnsType != 6) OR (Codelist.CL_ID is not null))
               then
                    TemporaryMonitoringDefRow.MTDR_InitParam
               else null
                end)";


        /// <summary>
        /// Join needed by InitAnswerWithConstantStatement, which refers to Codelist.CL_ID; without
        /// it that expression would name an unknown table. Being a left outer join it never removes
        /// product rows.
        /// </summary>
        private const string AdditionalJoinStatementMacroWithConstatInitStatement =
            @"
            left outer join Codelist
                         on Codelist.CL_ID = TemporaryMonitoringDefRow.CL_ID
                        and Codelist.CL_Key = TemporaryMonitoringDefRow.MTDR_InitParam";

        /// <summary>
        /// Column list only; it needs a select such as InitAnswersTmpMonitoringStatement appended
        /// to form a complete insert.
        /// </summary>
        private const string InsertInitAnswersStatement =
            @"
         insert into TemporaryMonitoringAnswerRows(
         GuID,
         QuestionID,
         ProductId,
         AutomaticAnswer,
         TargetDescription,
         TargetValue)";

        private const string InitAnswersTmpMonitoringStatement =
            @"
         select @guId,
                TemporaryMonitoringDefRow.MTDR_ID,
                TemporaryMonitoringAvailableProducts.ProductId,
                " +
            AutomaticAnswerInitStatementMacro + @",
                (select TemporaryMonitoringTargets.Description
                                       from TemporaryMonitoringTargets
                                            join MonitoringTargetValuePRD
                                               on MonitoringTargetValuePRD.MT_ID = TemporaryMonitoringTargets.MonitoringTargetId
                                              and MonitoringTargetValuePRD.PRD_ID = TemporaryMonitoringAvailableProducts.ProductID
                                      where TemporaryMonitoringTargets.GuID = @guId
                                        and TemporaryMonitoringTargets.Type = @MtFacings
                                        and TemporaryMonitoringDefRow.MTDR_AnsType = @QFacings
                                       order by MonitoringTargetValuePRD.MTTVPRD_TargetValue desc limit 1
                                      ),
                (select MonitoringTargetValuePRD.MTTVPRD_TargetValue
                                 from TemporaryMonitoringTargets
                                      join MonitoringTargetValuePRD
                                        on MonitoringTargetValuePRD.MT_ID = TemporaryMonitoringTargets.MonitoringTargetId
                                       and MonitoringTargetValuePRD.PRD_ID = TemporaryMonitoringAvailableProducts.ProductID
                                where TemporaryMonitoringTargets.GuID = @guId
                                  and TemporaryMonitoringTargets.Type = @MtFacings
                                  and TemporaryMonitoringDefRow.MTDR_AnsType = @QFacings
                                order by MonitoringTargetValuePRD.MTTVPRD_TargetValue desc limit 1
                              )
                from TemporaryMonitoringAvailableProducts
                join MonitoringDefRow as TemporaryMonitoringDefRow
                  on TemporaryMonitoringDefRow.MTD_ID = @mtdId
                 and TemporaryMonitoringDefRow.MTDR_ID = @questionId
                 and TemporaryMonitoringDefRow.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QLinearSpace, @QOutOfStock, @QDistribution, @QShelfLevelCompliance, @QPrice)
                left outer join TemporaryMonitoringAnswerRows
                  on TemporaryMonitoringAnswerRows.GuID = @guId
                 and TemporaryMonitoringAnswerRows.QuestionID = TemporaryMonitoringDefRow.MTDR_ID
                 and TemporaryMonitoringAnswerRows.ProductId = TemporaryMonitoringAvailableProducts.ProductId
                " +
            AdditionalJoinStatementMacro + @"
               where TemporaryMonitoringAvailableProducts.GuID = @guId
                 and TemporaryMonitoringAnswerRows.QuestionID is null
               " +
            AdditionalWhereStatementMacro;


        /// <summary>
        /// Extra joins for questions that depend on a parent question: they expose the parent
        /// definition and the parent's temporary row for the same product as
        /// SuperTemporaryMonitoringAnswerRows, which the where conditions and
        /// InitAnswersTmpMonitoringStatementParentAnswerValueSnippet then test. Left joins keep
        /// questions without a parent.
        /// </summary>
        private const string
            InitAnswersTmpMonitoringRowAdditionalJoinForConditionalQuestionStatement =
                @"
            left outer join MonitoringDefRow as SuperMonitoringDefRow
              on SuperMonitoringDefRow.MTD_ID = TemporaryMonitoringDefRow.MTD_ID
             and SuperMonitoringDefRow.MTDR_ID = TemporaryMonitoringDefRow.MTDR_SuperID
            left outer join TemporaryMonitoringAnswerRows as SuperTemporaryMonitoringAnswerRows
              on SuperTemporaryMonitoringAnswerRows.GuID = @guId
             and SuperTemporaryMonitoringAnswerRows.QuestionID = SuperMonitoringDefRow.MTDR_ID
             and SuperTemporaryMonitoringAnswerRows.ProductId = TemporaryMonitoringAvailableProducts.ProductId";

        /// <summary>
        /// Appended where condition that limits InitAnswersTmpMonitoringStatement to one available
        /// product.
        /// </summary>
        private const string InitAnswersTmpMonitoringRowConditionForProductStatement =
            @"
            and TemporaryMonitoringAvailableProducts.ProductId = @productId";

        /// <summary>
        /// Last-answer lookup for the same customer and user, per product of the outer query;
        /// %fieldMacro% must be replaced by the MonitoringLastAnswer column to read.
        /// </summary>
        private const string
            InitAnswersTmpMonitoringRowWithHistoricalAnswerFollowUserStatement =
                @"
         (select MonitoringLastAnswer.%fieldMacro%
                            from MonitoringLastAnswer
                           where MonitoringLastAnswer.MTD_ID = @mtdId                     
                             and MonitoringLastAnswer.CUS_ID = @cusId                       
                             and MonitoringLastAnswer.USR_ID = @userId                       
                             and MonitoringLastAnswer.PRD_ID = TemporaryMonitoringAvailableProducts.ProductId
                             and MonitoringLastAnswer.MTDR_ID = @questionId)";


        /// <summary>
        /// Last-answer lookup for the customer regardless of user: the union lists the last, second
        /// and third stored answers that have a date, newest first. Here %fieldMacro% is replaced
        /// by a row count for the limit; as a scalar subquery the outer select yields the first row
        /// of that limited list. Example: answers dated on three visits give the newest one; none
        /// dated gives null.
        /// </summary>
        private const string
            InitAnswersTmpMonitoringRowWithHistoricalAnswerFollowCustomerStatement =
                @"
         (select LastAnswer
           from (select MonitoringLastAnswer.MLA_LastAnswerDate as LastAnswerDate,
                         MonitoringLastAnswer.MLA_LastAnswer as LastAnswer
                    from MonitoringLastAnswer 
                         join MonitoringDefRow
                           on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                               and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
                   where MonitoringLastAnswer.MTD_ID = @mtdId
                     and MonitoringLastAnswer.MTDR_ID = @questionId
                     and MonitoringLastAnswer.CUS_ID = @cusId
                     and MonitoringLastAnswer.PRD_ID = TemporaryMonitoringAvailableProducts.ProductId
                     and MonitoringLastAnswer.MLA_LastAnswerDate is not null
                   union all
                  select MonitoringLastAnswer.MLA_2ndLastAnswerDate as LastAnswerDate,
                         MonitoringLastAnswer.MLA_2ndLastAnswer as LastAnswer
                    from MonitoringLastAnswer 
                         join MonitoringDefRow
                           on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                               and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
                   where MonitoringLastAnswer.MTD_ID = @mtdId
                     and MonitoringLastAnswer.MTDR_ID = @questionId
                     and MonitoringLastAnswer.CUS_ID = @cusId
                     and MonitoringLastAnswer.PRD_ID = TemporaryMonitoringAvailableProducts.ProductId
                     and MonitoringLastAnswer.MLA_2ndLastAnswerDate is not null
                   union all
                  select MonitoringLastAnswer.MLA_3rdLastAnswerDate as LastAnswerDate,
                         MonitoringLastAnswer.MLA_3rdLastAnswer as LastAnswer
                    from MonitoringLastAnswer 
                         join MonitoringDefRow
                           on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                               and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
                   where MonitoringLastAnswer.MTD_ID = @mtdId
                     and MonitoringLastAnswer.MTDR_ID = @questionId
                     and MonitoringLastAnswer.CUS_ID = @cusId
                     and MonitoringLastAnswer.PRD_ID = TemporaryMonitoringAvailableProducts.ProductId
                     and MonitoringLastAnswer.MLA_3rdLastAnswerDate is not null
                order by LastAnswerDate DESC
                   limit %fieldMacro%))";

        /// <summary>
        /// Reads a numeric last answer as float for a calculated question; "@%parameterMacro%"
        /// becomes a parameter name holding the referenced question's real id. Only decimal,
        /// integer, facings and linear-space definitions qualify, and the user and customer must
        /// match.
        /// </summary>
        private const string
            CalculatedAnswersTmpMonitoringRowWithHistoricalAnswerStatement =
                @"
         select cast (MonitoringLastAnswer.%fieldMacro% as float) 
                             from MonitoringDefRow
                               join MonitoringLastAnswer on     MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID
                                                            and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID
                                                            and MonitoringLastAnswer.CUS_ID = @cusId                       
                                                            and MonitoringLastAnswer.USR_ID = @userId                       
                                                            and MonitoringLastAnswer.PRD_ID = TemporaryMonitoringAvailableProducts.ProductId
                           where MonitoringDefRow.MTDR_RealID = @%parameterMacro%
                              and MonitoringDefRow.MTDR_AnsType in (@QDecimal, @QInteger, @QFacings, @QLinearSpace)";

        /// <summary>
        /// Reads the current session answer (manual before automatic) of a referenced question as
        /// float. The SeqNo test allows only questions that come before the calculated question, so
        /// a calculation never reads itself or later results.
        /// </summary>
        private const string
            CalculatedAnswersTmpMonitoringRowWithCurrentAnswerStatement =
                @"
         select cast (coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as float) 
                             from TemporaryMonitoringAnswerRows
                           where QuestionId in (select MonitoringDefRow.MTDR_ID 
                                                      from MonitoringDefRow 
                                                    where     MonitoringDefRow.MTD_ID = @mtdId
                                                          and MonitoringDefRow.MTDR_realid = @%parameterMacro%
                                                          and MonitoringDefRow.MTDR_AnsType in (@QDecimal, @QInteger, @QFacings, @QLinearSpace)
                                                          and MonitoringDefRow.MTDR_SeqNo < @calculatedQuestionSeqNo)
                             and TemporaryMonitoringAnswerRows.ProductId = TemporaryMonitoringAvailableProducts.ProductId
                             and TemporaryMonitoringAnswerRows.GuID = @guId";

        /// <summary>
        /// Token in InitAnswersTmpMonitoringRowWithAnswerMacroStatement that is replaced by a
        /// select returning one value per product.
        /// </summary>
        private const string AnswerMacro = "%answerMacro%";

        /// <summary>
        /// Wraps the value select in parentheses so it can stand in the select list as a scalar
        /// subquery.
        /// </summary>
        private const string InitAnswersTmpMonitoringRowWithAnswerMacroStatement =
            @"
         (" + AnswerMacro + @")";

        /// <summary>
        /// Token for a column name (or, in the follow-customer history, a limit) inside the *Macro
        /// and history statements.
        /// </summary>
        private const string FieldMacro = "%fieldMacro%";
        /// <summary>
        /// Token for the parameter name suffix in the calculated-answer statements; it follows an
        /// "@", so the replacement must be a valid parameter name.
        /// </summary>
        private const string ParameterMacro = "%parameterMacro%";

        /// <summary>
        /// Reads one Product column for the product of the outer query; %fieldMacro% is the column
        /// name.
        /// </summary>
        private const string ProductFieldInitAnswerMacro =
            @"select %fieldMacro% from Product where Product.PRD_ID = TemporaryMonitoringAvailableProducts.ProductID";

        /// <summary>
        /// Float version of ProductFieldInitAnswerMacro for calculated questions.
        /// </summary>
        private const string ProductFieldCalculatedAnswerMacro =
            @"select cast (%fieldMacro% as float) from Product where Product.PRD_ID = TemporaryMonitoringAvailableProducts.ProductID";

        /// <summary>
        /// Reads a packaging-unit column as float from the product's default packaging unit; a
        /// product without a matching ProdPackU row yields null.
        /// </summary>
        private const string ProductPackageFieldCalculatedAnswerMacro = @"
         select cast (ProdPackU.%fieldMacro% as float) 
         from Product 
            join  ProdPackU on ProdPackU.PRD_ID = Product.PRD_ID
                  and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit
         where Product.PRD_ID = TemporaryMonitoringAvailableProducts.ProductID";


        private const string
            ListingFieldInitAnswerMacro =
                @"select %fieldMacro% from ListedProducts 
                                                            where ProductId = TemporaryMonitoringAvailableProducts.ProductID
                                                                  and CustomerId = @customerId";

        /// <summary>
        /// Float version of ListingFieldInitAnswerMacro for calculated questions.
        /// </summary>
        private const string
            ListingFieldCalculatedAnswerMacro =
                @"select cast (%fieldMacro%  as float) from ListedProducts 
                                                            where ProductId = TemporaryMonitoringAvailableProducts.ProductID
                                                                  and CustomerId = @customerId";

        /// <summary>
        /// Token in ProductCodelistInitAnswerMacro, TmpProductCountOfSubtreeCodelistStatement and
        /// similar texts, replaced by one of the Product codelist column names that follow.
        /// </summary>
        private const string CodelistFieldMacro = "%CodelistFieldMacro%";
        /// <summary>
        /// Column names put in place of CodelistFieldMacro; the twelve constants map the codelist
        /// init types to Product.PRD_CL1 through Product.PRD_CL12.
        /// </summary>
        private const string Codelist1Field = "Product.PRD_CL1";
        private const string Codelist2Field = "Product.PRD_CL2";
        private const string Codelist3Field = "Product.PRD_CL3";
        private const string Codelist4Field = "Product.PRD_CL4";
        private const string Codelist5Field = "Product.PRD_CL5";
        private const string Codelist6Field = "Product.PRD_CL6";
        private const string Codelist7Field = "Product.PRD_CL7";
        private const string Codelist8Field = "Product.PRD_CL8";
        private const string Codelist9Field = "Product.PRD_CL9";
        private const string Codelist10Field = "Product.PRD_CL10";
        private const string Codelist11Field = "Product.PRD_CL11";
        private const string Codelist12Field = "Product.PRD_CL12";

        /// <summary>
        /// Returns the CL_TParam of the codelist item whose key equals the product's codelist
        /// column, so the automatic answer is the item's parameter text rather than its key.
        /// </summary>
        private const string
            ProductCodelistInitAnswerMacro =
                @"select Codelist.CL_TParam from Codelist 
                                                                  left join Product 
                                                                  where Codelist.CL_ID = @codelistId 
                                                                        and Product.PRD_ID = TemporaryMonitoringAvailableProducts.ProductID
                                                                        and Codelist.CL_Key = " +
                CodelistFieldMacro + @"";


        /// <summary>
        /// Init value from GenInfo: the GenInfoT definition is the first one, by group then
        /// description, whose type equals MTDR_InitParam. For a 'CMB' prefix the recursive query
        /// splits the option list after "CMB:" at ';' and drops each option's first and last
        /// character; the option whose index equals the position of the first '1' in GI_Info is
        /// returned. Example: options 'A';'B' with GI_Info '01' give B; no '1' gives null. 'DAT'
        /// strips dots, so 12.34 becomes 1234; other types return GI_Info unchanged.
        /// </summary>
        private const string GenInfoInitAnswerMacro =
            @"select case 
                                                            when substr(GenInfoT.GIT_Ans, 1, instr(GenInfoT.GIT_Ans, ':') - 1) = 'CMB' then 
                                                            (  /* subquery to parse out text value of selected option */
                                                               with options(Value, SourceString, DelimiterIndex, ValueIndex) AS 
                                                                     (
                                                                           values(null, 
                                                                                 replace(GenInfoT.GIT_Ans,'CMB:',''),
                                                                                 1,
                                                                                 0)
                                                                           UNION ALL SELECT
                                                                              substr(SourceString, 2,
                                                                                 case when instr(SourceString, ';')
                                                                           then instr(SourceString, ';')-3
                                                                              else length(SourceString)-2 end),
                                                                           ltrim(substr(SourceString, instr(SourceString, ';')), ';'),
                                                                           instr(SourceString, ';'),
                                                                           ValueIndex+1
                                                                           FROM options
                                                                           WHERE DelimiterIndex > 0
                                                                     )
                                                               SELECT Value FROM options WHERE ValueIndex = instr(GI_Info, '1') 
                                                            )
                                                            when substr(GenInfoT.GIT_Ans, 1, instr(GenInfoT.GIT_Ans, ':') - 1) = 'DAT' 
                                                               then replace(GI_Info, '.', '') 
                                                            else GenInfo.GI_Info
                                                            end
                                                      from MonitoringDefRow
                                                        left join GenInfoT
                                                          on GenInfoT.GIT_ID = (select GenInfoDefition.GIT_ID 
                                                                                  from GenInfoT as GenInfoDefition
                                                                                 where GenInfoDefition.GIT_TYP = MonitoringDefRow.MTDR_InitParam
                                                                              order by GenInfoDefition.GIT_Group asc, GenInfoDefition.GIT_Desc asc limit 1)
                                                         and GenInfoT.GIT_RefTab = @refTab
                                                        left join GenInfo 
                                                          on GenInfo.GIT_ID = GenInfoT.GIT_ID
                                                      where MonitoringDefRow.MTDR_ID = TemporaryMonitoringDefRow.MTDR_ID
                                                            and MonitoringDefRow.MTD_ID = @monitoringId";


        /// <summary>
        /// Numeric GenInfo value as float for calculated questions; the definition type comes from
        /// the parameter named by ParameterMacro, and only definitions whose answer type prefix is
        /// 'NUM' give a value.
        /// </summary>
        private const string GenInfoCalculatedAnswerMacro =
            @"select cast (GenInfo.GI_Info as float)
                                                      from MonitoringDefRow
                                                        left join GenInfoT
                                                          on GenInfoT.GIT_ID = (select GenInfoDefition.GIT_ID 
                                                                                  from GenInfoT as GenInfoDefition
                                                                                 where GenInfoDefition.GIT_TYP = @" +
            ParameterMacro + @"
                                                                              order by GenInfoDefition.GIT_Group asc, GenInfoDefition.GIT_Desc asc limit 1)
                                                         and GenInfoT.GIT_RefTab = @refTab
                                                        left join GenInfo 
                                                          on GenInfo.GIT_ID = GenInfoT.GIT_ID
                                                      where MonitoringDefRow.MTDR_ID = TemporaryMonitoringDefRow.MTDR_ID
                                                            and MonitoringDefRow.MTD_ID = @monitoringId
                                                            and substr(GenInfoT.GIT_Ans, 1, instr(GenInfoT.GIT_Ans, ':') - 1) = 'NUM'";

        /// <summary>
        /// Appended to a GenInfo select to pick the record that refers to the product; GI_Ref is
        /// cast to int for the comparison.
        /// </summary>
        private const string ProductGenInfoCondition =
            @" and cast(GenInfo.GI_Ref as int) = TemporaryMonitoringAvailableProducts.ProductID";

        /// <summary>
        /// Appended to a GenInfo select for product-at-customer values: GI_Ref2 must name the
        /// product and GI_Ref the customer.
        /// </summary>
        private const string ProductAtCustomerGenInfoCondition =
            @" and cast(GenInfo.GI_Ref2 as int) = TemporaryMonitoringAvailableProducts.ProductID and cast(GenInfo.GI_Ref as int) = @customerId";

        /// <summary>
        /// Appended last so a GenInfo select returns at most one row, chosen by lowest definition
        /// id.
        /// </summary>
        private const string OnlyOneRowCondition =
            @" order by GenInfoT.GIT_ID limit 1";


        /// <summary>
        /// Moves the available products of a session to a new GuID instead of deleting them; answer
        /// rows are not moved by this statement.
        /// </summary>
        private const string
            DeleteUpdateTemporaryMonitoringAvailableProductsStatement =
                @"
         update TemporaryMonitoringAvailableProducts
            set GuID = @newGuId
         where GuID = @oldGuId ";

        /// <summary>
        /// Deletes all of a product's rows in the session only when none of that product's rows has
        /// an answer or automatic answer. Example: product 5 with an empty row for one question and
        /// an answer for another keeps both rows.
        /// </summary>
        private const string DeleteOnlyEmptyTemporaryAnswerRowsStatement =
            @"
         delete from TemporaryMonitoringAnswerRows
         where TemporaryMonitoringAnswerRows.GuID = @guId
           and not exists (select 1 
                             from TemporaryMonitoringAnswerRows as ExistsTemporaryMonitoringAnswerRows
                            where ExistsTemporaryMonitoringAnswerRows.GuID = @guId
                              and ExistsTemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAnswerRows.ProductID              
                              and (   (ExistsTemporaryMonitoringAnswerRows.Answer is not null) 
                                   or (ExistsTemporaryMonitoringAnswerRows.AutomaticAnswer is not null)))";

        /// <summary>
        /// Clears every product answer row of a session.
        /// </summary>
        private const string DeleteTemporaryAnswerRowsStatement =
            @"
         delete from TemporaryMonitoringAnswerRows
         where TemporaryMonitoringAnswerRows.GuID = @guId ";

        /// <summary>
        /// Clears the session's available products.
        /// </summary>
        private const string DeleteTemporaryMonitoringAvailableProductsStatement =
            @"
         delete from TemporaryMonitoringAvailableProducts
         where TemporaryMonitoringAvailableProducts.GuID = @guId ";

        /// <summary>
        /// Column list only; needs an appended select producing the six listed values.
        /// </summary>
        private const string
            InsertTmpMonitoringRowsAvailableProductsFromSelectStatement =
                @"
         insert into TemporaryMonitoringAvailableProducts (
         GuID,
         ProductID,
         InitializedProduct,
         InProductList,
         CategoryIdPath,
         BrandIdPath)";

        private const string
            InsertProductTmpMonitoringRowsFromMonitoringAnsOutInitProductsStatement =
                @"
         insert into TemporaryMonitoringAvailableProducts (
         GuID,
         ProductID,
         InitializedProduct,
         InProductList,
         CategoryIdPath,
         BrandIdPath)
         select distinct @guId,
                MonitoringAnsRow.PRD_ID,
                @initPrd,
                @productList,
               (select MonitoringProdCat.PRC_IDPath
                                    from Product
                                      join ProdCat as MonitoringProdCat
                                        on MonitoringProdCat.PRC_ID = Product.PRC_ID
                                   where Product.PRD_ID = MonitoringAnsRow.PRD_ID),
                (select Brand.HIN_IDPath
                                    from Hierarchy
                                         join Prod2Hierarchy as ProductBrand
                                            on Hierarchy.HIE_ID = ProductBrand.HIE_ID
                                           and (ProductBrand.P2H_VALIDFROM is Null or date(ProductBrand.P2H_VALIDFROM) <= date(@currentDateTimeBrand)) 
                                           and (ProductBrand.P2H_VALIDTILL is Null or date(ProductBrand.P2H_VALIDTILL) >= date(@currentDateTimeBrand))
                                         join HierarchyNode as Brand
                                            on Brand.HIN_ID = ProductBrand.HIN_ID
                                               and Brand.HIE_ID = ProductBrand.HIE_ID
                                   where ProductBrand.PRD_ID = MonitoringAnsRow.PRD_ID
                                     and Hierarchy.HIE_IntType = @brandHierarchyType)
           from MonitoringAnsRow
                join Product
                  on Product.PRD_ID = MonitoringAnsRow.PRD_ID
                join MonitoringDefRow
                  on MonitoringDefRow.MTDR_ID = MonitoringAnsRow.MTDR_ID
                 and MonitoringDefRow.MTD_ID = @mtdId
                 and MonitoringDefRow.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QLinearSpace, @QOutOfStock, @QDistribution, @QShelfLevelCompliance, @QPrice)
                left outer join TemporaryMonitoringAvailableProducts as ExistsTemporaryMonitoringAnswerRows
                  on ExistsTemporaryMonitoringAnswerRows.GuID = @guId
                 and ExistsTemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID
          where MonitoringAnsRow.MTA_ID = @mtaId
            and ExistsTemporaryMonitoringAnswerRows.ProductID is null ";

        /// <summary>
        /// Same registration as
        /// InsertProductTmpMonitoringRowsFromMonitoringAnsOutInitProductsStatement, but taking
        /// products from the session's own answer rows, so products answered in the session but
        /// missing from the available list are added.
        /// </summary>
        private const string
            InsertTemporaryMonitoringAvailableProductsFromTemporaryMonitoringAnswerRowsOutInitProductsStatement =
                @"
         insert into TemporaryMonitoringAvailableProducts (
         GuID,
         ProductID,
         InitializedProduct,
         InProductList,
         CategoryIdPath,
         BrandIdPath)
         select distinct @guId,
                TemporaryMonitoringAnswerRows.ProductID,
                @initPrd,
                @productList,
               (select MonitoringProdCat.PRC_IDPath
                                    from Product
                                      join ProdCat as MonitoringProdCat
                                        on MonitoringProdCat.PRC_ID = Product.PRC_ID
                                   where Product.PRD_ID = TemporaryMonitoringAnswerRows.ProductID),
                (select Brand.HIN_IDPath
                                    from Hierarchy
                                         join Prod2Hierarchy as ProductBrand
                                            on Hierarchy.HIE_ID = ProductBrand.HIE_ID
                                           and (ProductBrand.P2H_VALIDFROM is Null or date(ProductBrand.P2H_VALIDFROM) <= date(@currentDateTimeBrand)) 
                                           and (ProductBrand.P2H_VALIDTILL is Null or date(ProductBrand.P2H_VALIDTILL) >= date(@currentDateTimeBrand))
                                         join HierarchyNode as Brand
                                            on Brand.HIN_ID = ProductBrand.HIN_ID
                                               and Brand.HIE_ID = ProductBrand.HIE_ID
                                   where ProductBrand.PRD_ID = TemporaryMonitoringAnswerRows.ProductID
                                     and Hierarchy.HIE_IntType = @brandHierarchyType)
           from TemporaryMonitoringAnswerRows
                join Product
                  on Product.PRD_ID = TemporaryMonitoringAnswerRows.ProductID
                join MonitoringDefRow
                  on MonitoringDefRow.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                 and MonitoringDefRow.MTD_ID = @mtdId
                 and MonitoringDefRow.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QLinearSpace, @QOutOfStock, @QDistribution, @QShelfLevelCompliance, @QPrice)
                left outer join TemporaryMonitoringAvailableProducts as ExistsTemporaryMonitoringAnswerRows
                  on ExistsTemporaryMonitoringAnswerRows.GuID = @guId
                 and ExistsTemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAnswerRows.ProductID
          where TemporaryMonitoringAnswerRows.GuID = @guId
            and ExistsTemporaryMonitoringAnswerRows.ProductID is null ";

        private const string LinearSpaceAnswerFromTmpMonitoringRowFacing = @"
           (select case when (Product.PRD_FacingWidth is null or coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer) is null)
                     then null
                     else (Product.PRD_FacingWidth * coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer))
                   end as LinearSpace
              from TemporaryMonitoringAnswerRows as FacingAnswer
                   join Product
                     on Product.PRD_ID = FacingAnswer.ProductID
             where FacingAnswer.GuID = @guId
               and FacingAnswer.ProductID = %LINEARSPACE_PRODUCTID_MACRO%
               and FacingAnswer.QuestionID = @facingsQuestionId
           )";

        /// <summary>
        /// Token inside the linear-space statements for the product id of the facings row to read.
        /// </summary>
        private const string LinearSpaceAnswerProductMacro =
            @"%LINEARSPACE_PRODUCTID_MACRO%";

        /// <summary>
        /// Sets the automatic answer of one linear-space question for all session products from
        /// their facings row; with the product token replaced by
        /// TemporaryMonitoringAnswerRows.ProductID each row reads its own product. Rows whose
        /// product has no facings row get null, and AdditionalWhereStatementMacro can narrow the
        /// products.
        /// </summary>
        private const string
            InitUpdateAllLinearSpaceAnswersTmpMonitoringRowFromFacings =
                @"
         update TemporaryMonitoringAnswerRows
            set AutomaticAnswer = 
           (select case when (Product.PRD_FacingWidth is null or coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer) is null)
                     then null
                     else (Product.PRD_FacingWidth * coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer))
                   end as LinearSpace
              from TemporaryMonitoringAnswerRows as FacingAnswer
                   join Product
                     on Product.PRD_ID = FacingAnswer.ProductID
             where FacingAnswer.GuID = @guId
               and FacingAnswer.ProductID = %LINEARSPACE_PRODUCTID_MACRO%
               and FacingAnswer.QuestionID = @facingsQuestionId
           )
         where TemporaryMonitoringAnswerRows.GuID = @guId
            and TemporaryMonitoringAnswerRows.QuestionID = @linearSpaceQuestionId
         " + AdditionalWhereStatementMacro;

        /// <summary>
        /// Appended where condition that limits a TemporaryMonitoringAnswerRows statement to one
        /// product.
        /// </summary>
        private const string
            ProductConditionForAnswersTmpMonitoringRowStatement =
                @"
            and TemporaryMonitoringAnswerRows.ProductId = @productId";

        /// <summary>
        /// Returns a row when some available product is still incomplete: a product-level question
        /// with no parent, or whose condition text matches the parent's answer, has neither answer
        /// nor automatic answer; or the product has no rows at all. like(pattern, text, escape)
        /// requires the condition to contain %PARENT_ANSWER%, later '=', and later ('value'; e.g.
        /// %PARENT_ANSWER% = ('7') matches parent answer 7. A null parent answer makes the pattern
        /// null, so such a question counts as not required. No row means every product is complete,
        /// also when none are available.
        /// </summary>
        private const string CheckAllProductsAnsweredStatement =
            @"
         select 1
           from TemporaryMonitoringAvailableProducts as TemporaryMonitoringAvailableProducts
                join Product
                  on Product.PRD_ID = TemporaryMonitoringAvailableProducts.ProductID
          where TemporaryMonitoringAvailableProducts.GuID = @guId 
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
        /// Removes stored rows left with no answer, automatic answer or file name; rows only become
        /// empty after UpdateAnswerRowsStatement copies nulls from missing or empty temporary rows,
        /// so running this first leaves them in place.
        /// </summary>
        private const string DeleteAnswerRowsStatement =
            @"
         delete from MonitoringAnsRow
          where MonitoringAnsRow.MTA_ID = @mtaId
            and MonitoringAnsRow.MTAR_AutomaticAnswer is null
            and MonitoringAnsRow.MTAR_Answer is null
            and MonitoringAnsRow.MTAR_StorageFileName is null";

        private const string UpdateAnswerRowsStatement =
            @"
         update MonitoringAnsRow
            set MTAR_Answer = (select case when QuestionDef.MTDR_AnsType = @photoQuestionType
                                       then null
                                       else TemporaryMonitoringAnswerRows.Answer
                                       end
                                 from TemporaryMonitoringAnswerRows
                                       join TemporaryMonitoringAnswer as TempAns
                                            on TempAns.GuID = TemporaryMonitoringAnswerRows.GuID
                                       join MonitoringDefRow as QuestionDef
                                            on QuestionDef.MTD_ID = TempAns.MonitoringId
                                               and QuestionDef.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                                where TemporaryMonitoringAnswerRows.GuID = @guId
                                  and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                  and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID),
                 MTAR_AutomaticAnswer = (select case when QuestionDef.MTDR_AnsType = @linearSpaceAnsType and QuestionDef.MTDR_InitType = @linearSpaceInitType 
                                                       or QuestionDef.MTDR_InitType = @calculatedQuestionInitType
                                               then TemporaryMonitoringAnswerRows.AutomaticAnswer
                                               else MTAR_AutomaticAnswer
                                               end
                                 from TemporaryMonitoringAnswerRows
                                       join TemporaryMonitoringAnswer as TempAns
                                            on TempAns.GuID = TemporaryMonitoringAnswerRows.GuID
                                       join MonitoringDefRow as QuestionDef
                                            on QuestionDef.MTD_ID = TempAns.MonitoringId
                                               and QuestionDef.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                                where TemporaryMonitoringAnswerRows.GuID = @guId
                                  and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                  and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID),
                MTAR_UserAction = (select TemporaryMonitoringAnswerRows.UserActionID
                                     from TemporaryMonitoringAnswerRows
                                    where TemporaryMonitoringAnswerRows.GuID = @guId
                                      and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                      and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID),
                MTAR_TargetDescription = case when MTAR_TargetDescription is not null
                                           then MTAR_TargetDescription
                                           else (select TemporaryMonitoringAnswerRows.TargetDescription
                                                   from TemporaryMonitoringAnswerRows
                                                  where TemporaryMonitoringAnswerRows.GuID = @guId
                                                    and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                                    and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID)
                                         end,
                MTAR_TargetValue = case when MTAR_TargetValue is not null
                                           then MTAR_TargetValue
                                           else (select TemporaryMonitoringAnswerRows.TargetValue
                                                   from TemporaryMonitoringAnswerRows
                                                  where TemporaryMonitoringAnswerRows.GuID = @guId
                                                    and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                                    and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID)
                                   end,
                MTAR_StorageFileName = (select case when QuestionDef.MTDR_AnsType = @photoQuestionType
                                             then TemporaryMonitoringAnswerRows.Answer
                                             else null
                                             end
                                          from TemporaryMonitoringAnswerRows
                                          join TemporaryMonitoringAnswer as TempAns
                                            on TempAns.GuID = TemporaryMonitoringAnswerRows.GuID
                                          join MonitoringDefRow as QuestionDef
                                            on QuestionDef.MTD_ID = TempAns.MonitoringId
                                               and QuestionDef.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                                       where TemporaryMonitoringAnswerRows.GuID = @guId
                                         and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                         and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID),
                MTAR_PhotoUploaded = coalesce((select TemporaryMonitoringAnswerRows.PhotoUploaded
                                        from TemporaryMonitoringAnswerRows
                                       where TemporaryMonitoringAnswerRows.GuID = @guId
                                         and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                         and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID), 0),
                MTAR_PhotoCreatedAt = (select TemporaryMonitoringAnswerRows.PhotoCreatedAt
                                         from TemporaryMonitoringAnswerRows
                                        where TemporaryMonitoringAnswerRows.GuID = @guId
                                          and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                          and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID)
                                      where MonitoringAnsRow.MTA_ID = @mtaId";

        private const string InsertAnswerRowsStatement =
            @"
         insert into MonitoringAnsRow(
            MTA_ID, 
            MTDR_ID, 
            PRD_ID, 
            MTAR_Answer, 
            MTAR_AutomaticAnswer, 
            MTAR_UserAction,
            MTAR_TargetDescription,
            MTAR_TargetValue,
            MTAR_Flags, 
            MTAR_Note,
            MTAR_StorageFileName,
            MTAR_PhotoUploaded,
            MTAR_PhotoCreatedAt)
         select @mtaId,
                TemporaryMonitoringAnswerRows.QuestionID,
                TemporaryMonitoringAnswerRows.ProductID,
                case when QuestionDef.MTDR_AnsType = @photoQuestionType
                                             then null
                                             else TemporaryMonitoringAnswerRows.Answer
                                             end,
                TemporaryMonitoringAnswerRows.AutomaticAnswer,
                TemporaryMonitoringAnswerRows.UserActionID,
                TemporaryMonitoringAnswerRows.TargetDescription,
                TemporaryMonitoringAnswerRows.TargetValue,
                0,
                null,
                case when QuestionDef.MTDR_AnsType = @photoQuestionType
                                             then TemporaryMonitoringAnswerRows.Answer
                                             else null
                                             end,
                TemporaryMonitoringAnswerRows.PhotoUploaded,
                TemporaryMonitoringAnswerRows.PhotoCreatedAt
           from TemporaryMonitoringAnswerRows
             join TemporaryMonitoringAnswer as TempAns
               on TempAns.GuID = TemporaryMonitoringAnswerRows.GuID
             join MonitoringDefRow as QuestionDef
               on QuestionDef.MTD_ID = TempAns.MonitoringId
              and QuestionDef.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
          where TemporaryMonitoringAnswerRows.GuID = @guId
            and ((TemporaryMonitoringAnswerRows.Answer is not null) or (TemporaryMonitoringAnswerRows.AutomaticAnswer is not null))
            and not exists (select 1
                              from MonitoringAnsRow
                             where MonitoringAnsRow.MTA_ID = @mtaId
                               and MonitoringAnsRow.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                               and MonitoringAnsRow.PRD_ID = TemporaryMonitoringAnswerRows.ProductID)";

        /// <summary>
        /// For the automatic-only save path: removes stored rows without a manual answer whose
        /// session row is missing or has no automatic answer. Rows with a manual answer are never
        /// deleted here.
        /// </summary>
        private const string DeleteAutomaticAnswerRowsStatement =
            @"
         delete from MonitoringAnsRow
          where MonitoringAnsRow.MTA_ID = @mtaId
            and MonitoringAnsRow.MTAR_Answer is null
            and not exists (select 1
                              from TemporaryMonitoringAnswerRows
                             where TemporaryMonitoringAnswerRows.GuID = @guId
                               and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                               and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID
                               and TemporaryMonitoringAnswerRows.AutomaticAnswer is not null)";

        private const string UpdateAutomaticAnswerRowsStatement =
            @"
         update MonitoringAnsRow
            set MTAR_AutomaticAnswer = (select TemporaryMonitoringAnswerRows.AutomaticAnswer
                                          from TemporaryMonitoringAnswerRows
                                         where TemporaryMonitoringAnswerRows.GuID = @guId
                                           and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                           and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID),
                MTAR_UserAction = (select TemporaryMonitoringAnswerRows.UserActionID
                                     from TemporaryMonitoringAnswerRows
                                    where TemporaryMonitoringAnswerRows.GuID = @guId
                                      and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                      and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID),
                MTAR_TargetDescription = case when MTAR_TargetDescription is not null
                                           then MTAR_TargetDescription
                                           else (select TemporaryMonitoringAnswerRows.TargetDescription
                                                   from TemporaryMonitoringAnswerRows
                                                  where TemporaryMonitoringAnswerRows.GuID = @guId
                                                    and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                                    and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID)
                                         end,
                MTAR_TargetValue = case when MTAR_TargetValue is not null
                                           then MTAR_TargetValue
                                           else (select TemporaryMonitoringAnswerRows.TargetValue
                                                   from TemporaryMonitoringAnswerRows
                                                  where TemporaryMonitoringAnswerRows.GuID = @guId
                                                    and TemporaryMonitoringAnswerRows.QuestionID = MonitoringAnsRow.MTDR_ID
                                                    and TemporaryMonitoringAnswerRows.ProductID = MonitoringAnsRow.PRD_ID)
                                   end
          where MonitoringAnsRow.MTA_ID = @mtaId";
        private const string InsertAutomaticAnswerRowsStatement = @"
         insert into MonitoringAnsRow(
            MTA_ID, 
            MTDR_ID, 
            PRD_ID, 
            MTAR_AutomaticAnswer, 
            MTAR_TargetDescription,
            MTAR_TargetValue,
            MTAR_Flags, 
            MTAR_Note)
         select @mtaId,
                TemporaryMonitoringAnswerRows.QuestionID,
                TemporaryMonitoringAnswerRows.ProductID,
                TemporaryMonitoringAnswerRows.AutomaticAnswer,
                TemporaryMonitoringAnswerRows.TargetDescription,
                TemporaryMonitoringAnswerRows.TargetValue,
                0,
                null
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId
            and TemporaryMonitoringAnswerRows.AutomaticAnswer is not null
            and not exists (select 1
                              from MonitoringAnsRow
                             where MonitoringAnsRow.MTA_ID = @mtaId
                               and MonitoringAnsRow.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                               and MonitoringAnsRow.PRD_ID = TemporaryMonitoringAnswerRows.ProductID)";

        private const string TmpProductCountOfSubtreeStatement = @"
         select count(*) as CountProduct
           from ProdCat
                join ProdCat as SubProdCat
                  on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                join Product 
                  on Product.PRC_ID = SubProdCat.PRC_ID
                 and Exists (select 1
                               from TemporaryMonitoringAvailableProducts               
                              where TemporaryMonitoringAvailableProducts.GuID = @guId
                                and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID)
          where ProdCat.PRC_ID = @prcId";

        private const string TmpProductCountOfSubtreeBrandStatement =
            @"
         select count(*)
           from Product
          where exists (select 1 
                        from TemporaryMonitoringAvailableProducts as ProductAnswer
                           join HierarchyNode as Brand
                           on ProductAnswer.BrandIdPath like Brand.HIN_IDPath || '%'
                              and Brand.HIE_ID = @hierarchyId
                              and Brand.HIN_ID = @brandId
                        where Product.PRD_ID = ProductAnswer.ProductID
                              and ProductAnswer.GuID = @guId)";

        private const string TmpProductCountOfSubtreeCodelistStatement =
            @"
         select count(*)
           from Product
          where exists (select 1 
                        from TemporaryMonitoringAvailableProducts as ProductAnswer
                        where Product.PRD_ID = ProductAnswer.ProductID
                              and ProductAnswer.GuID = @guId
                              and " +
            CodelistFieldMacro + @" = @codelistItemInternalId)";

        /// <summary>
        /// Counts products in the category subtree that have an answer or automatic answer for the
        /// question; products without a row are not counted.
        /// </summary>
        private const string TmpProductCountOfSubtreeQuestionIsAnsweredStatement =
            @"
         select count(*) as CountProduct
           from ProdCat
                join ProdCat as SubProdCat
                  on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                join Product 
                  on Product.PRC_ID = SubProdCat.PRC_ID
                 and exists (select 1
                               from TemporaryMonitoringAnswerRows as AnsweredTemporaryMonitoringAnswerRows
                              where AnsweredTemporaryMonitoringAnswerRows.GuID = @guId
                                and AnsweredTemporaryMonitoringAnswerRows.ProductID = Product.PRD_ID
                                and AnsweredTemporaryMonitoringAnswerRows.QuestionID = @questionId
                                and (   AnsweredTemporaryMonitoringAnswerRows.Answer is not null
                                     or AnsweredTemporaryMonitoringAnswerRows.AutomaticAnswer is not null))
          where ProdCat.PRC_ID = @prcId";

        /// <summary>
        /// Counts products in the category subtree that have no row for this question. It also counts
        /// products whose row for this question has neither answer nor automatic answer.
        /// </summary>
        private const string TmpProductCountOfSubtreeQuestionIsNotAnsweredStatement =
            @"
         select count(*) as CountProduct
           from ProdCat
                join ProdCat as SubProdCat
                  on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                join Product 
                  on Product.PRC_ID = SubProdCat.PRC_ID
                join TemporaryMonitoringAvailableProducts
                  on TemporaryMonitoringAvailableProducts.ProductId = Product.PRD_ID
                 and TemporaryMonitoringAvailableProducts.GuID = @guId
                left outer join TemporaryMonitoringAnswerRows
                  on TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                 and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductId
                 and TemporaryMonitoringAnswerRows.QuestionID = @questionId
          where ProdCat.PRC_ID = @prcId
            and ((TemporaryMonitoringAnswerRows.QuestionID is null) 
                  or
                 (TemporaryMonitoringAnswerRows.QuestionID = @questionId
                 and TemporaryMonitoringAnswerRows.Answer is null 
                 and TemporaryMonitoringAnswerRows.AutomaticAnswer is null
                  )
                )";


        /// <summary>
        /// Token replaced by one of the AnswerPreferdAnswerType* expressions, deciding whether sums
        /// and counts use the manual answer, the automatic one, or one before the other.
        /// </summary>
        private const string PrefixOnlyAnswer = "%MACROONLYANSWER%";

        private const string TmpBoolAnswerSumOfSubtreeStatement = @"
         select case when (Exists (select 1
                                     from TemporaryMonitoringAnswerRows                                                       
                                    where TemporaryMonitoringAnswerRows.GuID = @guId                                      
                                      and TemporaryMonitoringAnswerRows.QuestionID = @questionId 
                                      and TemporaryMonitoringAnswerRows.ProductID in (select Product.PRD_ID
                                                                                        from ProdCat
                                                                                             join ProdCat as SubProdCat
                                                                                               on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                                                                                             join Product 
                                                                                               on Product.PRC_ID = SubProdCat.PRC_ID
                                                                                       where ProdCat.PRC_ID = @prcId)
                                      and " +
                                                                     PrefixOnlyAnswer + @" is not null))
                  then count(*)
                  else null
                end as CountProduct
           from ProdCat
                join ProdCat as SubProdCat
                  on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                join Product 
                  on Product.PRC_ID = SubProdCat.PRC_ID
                 and Exists (select 1
                               from TemporaryMonitoringAnswerRows               
                              where TemporaryMonitoringAnswerRows.GuID = @guId
                                and TemporaryMonitoringAnswerRows.ProductID = Product.PRD_ID 
                                and TemporaryMonitoringAnswerRows.QuestionID = @questionId
                                and " +
                                                                   PrefixOnlyAnswer + @" = @answer)
          where ProdCat.PRC_ID = @prcId";

        /// <summary>
        /// Sums the chosen answers of the subtree as integers; products without a row are skipped,
        /// and with no matching rows the sum is null.
        /// </summary>
        private const string TmpIntAnswerSumOfSubtreeStatement = @"
         select sum(cast(" + PrefixOnlyAnswer +
                                                                  @" as integer)) as AnswerSum
           from ProdCat
                join ProdCat as SubProdCat
                  on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                join Product 
                  on Product.PRC_ID = SubProdCat.PRC_ID
                join TemporaryMonitoringAnswerRows 
                  on TemporaryMonitoringAnswerRows.GuID = @guId
                 and TemporaryMonitoringAnswerRows.QuestionID = @questionId
                 and TemporaryMonitoringAnswerRows.ProductID = Product.PRD_ID
          where ProdCat.PRC_ID = @prcId";

        /// <summary>
        /// Replacement for PrefixOnlyAnswer that uses only the manual answer.
        /// </summary>
        private const string AnswerPreferdAnswerTypeOnlyAnswerStatement = @"
         TemporaryMonitoringAnswerRows.Answer";

        /// <summary>
        /// Replacement for PrefixOnlyAnswer that uses only the automatic answer.
        /// </summary>
        private const string
            AnswerPreferdAnswerTypeOnlyAutomativAnswerStatement =
                @"
         TemporaryMonitoringAnswerRows.AutomaticAnswer";

        /// <summary>
        /// Replacement for PrefixOnlyAnswer that takes the manual answer and falls back to the
        /// automatic one.
        /// </summary>
        private const string
            AnswerPreferdAnswerTypeAnswerBeforeAutomaticStatement =
                @"
         coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer)";

        /// <summary>
        /// Replacement for PrefixOnlyAnswer that prefers the automatic answer and falls back to the
        /// manual one.
        /// </summary>
        private const string
            AnswerPreferdAnswerTypeAutomaticAnswerBeforeAnswerStatement =
                @"
         coalesce(TemporaryMonitoringAnswerRows.AutomaticAnswer, TemporaryMonitoringAnswerRows.Answer)";

        /// <summary>
        /// Adds one product to the session with its category path and date-valid brand path; the
        /// left join keeps a product without a brand (BrandIdPath null), and the final test skips
        /// the insert if the product is already available.
        /// </summary>
        private const string InsertTmpMonitoringRowsStatement = @"
         insert into TemporaryMonitoringAvailableProducts (
         GuID,
         ProductID,
         InitializedProduct,
         InProductList,
         CategoryIdPath,
         BrandIdPath)
         select @guId,
                Product.PRD_ID,
                @initPrd,
                @productList,
                MonitoringProdCat.PRC_IDPath,
                ProductBrand.HIN_IDPath
           from Product
               join ProdCat as MonitoringProdCat
                 on MonitoringProdCat.PRC_ID = Product.PRC_ID
               left outer join (select Prod2Hierarchy.PRD_ID as PRD_ID,
                                       Brand.HIN_IDPath as HIN_IDPath
                                from Prod2Hierarchy
                                 join Hierarchy
                                   on Hierarchy.HIE_ID = Prod2Hierarchy.HIE_ID
                                      and Hierarchy.HIE_IntType = @brandHierarchyType
                                 join HierarchyNode as Brand
                                   on Brand.HIN_ID = Prod2Hierarchy.HIN_ID
                                      and Brand.HIE_ID = Hierarchy.HIE_ID
                                 where (date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDFROM is Null) 
                                       and (date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDTILL is Null)) as ProductBrand
                 on Product.PRD_ID = ProductBrand.PRD_ID
            left outer join TemporaryMonitoringAvailableProducts as ExistsTemporaryMonitoringAnswerRows
                  on ExistsTemporaryMonitoringAnswerRows.GuID = @guId
                 and ExistsTemporaryMonitoringAnswerRows.ProductID = Product.PRD_ID
          where Product.PRD_ID = @productId
            and ExistsTemporaryMonitoringAnswerRows.ProductID is null";

        /// <summary>
        /// Removes all answer rows of one product from the session.
        /// </summary>
        private const string DeleteTmpMonitoringRowsStatement =
            @"
         delete from TemporaryMonitoringAnswerRows 
          where GuID = @guId
            and ProductID = @productId";

        /// <summary>
        /// Removes one product from the session's available products; the category and brand row
        /// deletes below rely on this having happened first.
        /// </summary>
        private const string DeleteTmpMonitoringAvailableProductsStatement =
            @"
         delete from TemporaryMonitoringAvailableProducts 
          where GuID = @guId
            and ProductID = @productId";

        /// <summary>
        /// Keeps the user action only while the product's answer (manual before automatic, cast to
        /// integer) exceeds a non-null target; otherwise it is cleared. Example: target 5 with
        /// answer 7 keeps it; answer 4, no answer or no target clears it.
        /// </summary>
        private const string UpdateTmpMonitoringRecalculateUserActionProductRowsFacingsStatement =
            @"
         update TemporaryMonitoringAnswerRows
            set UserActionID = case when (    (TemporaryMonitoringAnswerRows.Answer is not null or TemporaryMonitoringAnswerRows.AutomaticAnswer is not null) 
                                          and (TemporaryMonitoringAnswerRows.TargetValue is not null) 
                                          and (TemporaryMonitoringAnswerRows.TargetValue < cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as integer)))
                                 then UserActionID
                                 else null
                               end  
          where TemporaryMonitoringAnswerRows.GuID = @guId  
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerRows.ProductID = @productId";

        /// <summary>
        /// Finds the facings-based linear-space question of the monitoring and whether the product
        /// already has a row for it: ExistsQuestionID is null when the row is missing, which
        /// separates InsertLinearSpaceAnswerStatement from UpdateLinearSpaceAnswerStatement. No row
        /// is returned if the product is not available or no such question exists.
        /// </summary>
        private const string CheckLinearSpaceAnswerAndQuestionIdStatement =
            @"
         select MonitoringDefRow.MTDR_ID as LinearSpaceQuestionId,
                TemporaryMonitoringAnswerRows.QuestionID as ExistsQuestionID
           from MonitoringDefRow
                left outer join TemporaryMonitoringAnswerRows
                  on TemporaryMonitoringAnswerRows.GuID = @guId 
                 and TemporaryMonitoringAnswerRows.QuestionID = MonitoringDefRow.MTDR_ID              
                 and TemporaryMonitoringAnswerRows.ProductID = @productId
          where MonitoringDefRow.MTD_ID = @monitoringId
            and MonitoringDefRow.MTDR_AnsType = @linearSpaceQuestionType
            and MonitoringDefRow.MTDR_InitType = @facingsInitializationType
            and exists (select 1 
                        from TemporaryMonitoringAvailableProducts
                        where TemporaryMonitoringAvailableProducts.GuID = @guId 
                          and TemporaryMonitoringAvailableProducts.ProductID = @productId)
            limit 1";

        private const string UpdateLinearSpaceAnswerStatement =
            @"
         update TemporaryMonitoringAnswerRows
            set AutomaticAnswer = 
           (select case when (Product.PRD_FacingWidth is null or coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer) is null)
                     then null
                     else (Product.PRD_FacingWidth * coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer))
                   end as LinearSpace
              from TemporaryMonitoringAnswerRows as FacingAnswer
                   join Product
                     on Product.PRD_ID = FacingAnswer.ProductID
             where FacingAnswer.GuID = @guId
               and FacingAnswer.ProductID = %LINEARSPACE_PRODUCTID_MACRO%
               and FacingAnswer.QuestionID = @facingsQuestionId
           )
         where TemporaryMonitoringAnswerRows.GuID = @guId              
            and TemporaryMonitoringAnswerRows.ProductID = @productId
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId";

        /// <summary>
        /// Inserts a linear-space row whose automatic answer is computed from facings in the same
        /// statement; the embedded target selects give null targets because the question is not a
        /// facings question.
        /// </summary>
        private const string InsertLinearSpaceAnswerStatement = @"
         insert into TemporaryMonitoringAnswerRows(
         GuID,
         QuestionID,
         ProductID,
         AutomaticAnswer,
         TargetDescription,
         TargetValue
         )
         values(
         @guId,
         @questionId,
         @productId,
         " +
                                                                @"
           (select case when (Product.PRD_FacingWidth is null or coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer) is null)
                     then null
                     else (Product.PRD_FacingWidth * coalesce(FacingAnswer.Answer, FacingAnswer.AutomaticAnswer))
                   end as LinearSpace
              from TemporaryMonitoringAnswerRows as FacingAnswer
                   join Product
                     on Product.PRD_ID = FacingAnswer.ProductID
             where FacingAnswer.GuID = @guId
               and FacingAnswer.ProductID = %LINEARSPACE_PRODUCTID_MACRO%
               and FacingAnswer.QuestionID = @facingsQuestionId
           ),
         (" +
                                                                SelectTemporaryMonitoringTargetsDescription +
                                                                @"),
         (" +
                                                                SelectTemporaryMonitoringTargetsTargetValue + "))";

        private const string InsertHistoricalMonitoringAnswersStatement = @"
         insert into TemporaryMonitoringAnswerRows (
            GuID,
            QuestionID, 
            ProductID,
            Answer,
            AutomaticAnswer,
            UserActionID,
            TargetDescription,
            TargetValue,
            PhotoUploaded,
            PhotoCreatedAt)
         select @guId,
                MonitoringAnsRow.MTDR_ID,
                MonitoringAnsRow.PRD_ID,
                (case when MonitoringAnsRow.MTAR_StorageFileName is null
                  then MonitoringAnsRow.MTAR_Answer
                  else MonitoringAnsRow.MTAR_StorageFileName
                end),
                MonitoringAnsRow.MTAR_AutomaticAnswer,
                MonitoringAnsRow.MTAR_UserAction,
                MonitoringAnsRow.MTAR_TargetDescription,
                MonitoringAnsRow.MTAR_TargetValue,
                MonitoringAnsRow.MTAR_PhotoUploaded,
                MonitoringAnsRow.MTAR_PhotoCreatedAt
           from MonitoringAnsRow
          where MonitoringAnsRow.MTA_ID = @monitoringAnswerId";

        /// <summary>
        /// Registers every product of the stored answer with both flags set to 0, along with its
        /// category path and its date-valid brand path, or null when it has none.
        /// </summary>
        private const string
            InsertHistoricalMonitoringAvailableProductsStatement = @"
         insert into TemporaryMonitoringAvailableProducts (
            GuID,
            ProductID,
            InitializedProduct,
            InProductList,
            CategoryIdPath,
            BrandIdPath
         )       
         select distinct @guId,
                MonitoringAnsRow.PRD_ID,
                0,
                0,
                MonitoringProdCat.PRC_IDPath,
                ProductBrand.HIN_IDPath
           from MonitoringAnsRow
               join Product
                 on Product.PRD_ID = MonitoringAnsRow.PRD_ID
               join ProdCat as MonitoringProdCat
                 on MonitoringProdCat.PRC_ID = Product.PRC_ID
               left outer join (select Prod2Hierarchy.PRD_ID as PRD_ID,
                                       Brand.HIN_IDPath as HIN_IDPath
                                from Prod2Hierarchy
                                 join Hierarchy
                                   on Hierarchy.HIE_ID = Prod2Hierarchy.HIE_ID
                                      and Hierarchy.HIE_IntType = @brandHierarchyType
                                 join HierarchyNode as Brand
                                   on Brand.HIN_ID = Prod2Hierarchy.HIN_ID
                                      and Brand.HIE_ID = Hierarchy.HIE_ID
                                 where (date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDFROM is Null) 
                                       and (date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDTILL is Null)) as ProductBrand
                 on Product.PRD_ID = ProductBrand.PRD_ID
          where MonitoringAnsRow.MTA_ID = @monitoringAnswerId";

        /// <summary>
        /// Parent answer expression (manual before automatic) used when filling
        /// ParentConditionMacro in the availability checks below.
        /// </summary>
        private const string
            CheckQuestionIsAvailableForMonitoringProductParentAnswerValueSnippet =
                "coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer)";

        /// <summary>
        /// Token in the availability checks; it must become a condition on the parent answer, as
        /// MonitoringDefRowSuper.MTDR_ID is null only covers questions without a parent.
        /// </summary>
        private const string ParentConditionMacro = "%PARENT_CONDITION%";

        /// <summary>
        /// Same from/where part as CheckQuestionIsAvailableForMonitoringProductStatement without
        /// the select list, so a different select list can be put in front of it.
        /// </summary>
        private const string
            CheckQuestionIsAvailableForMonitoringProductFromStatement = @"
                      from MonitoringDefRow             
           left outer join MonitoringDefRow as MonitoringDefRowSuper
                        on MonitoringDefRowSuper.MTD_ID = MonitoringDefRow.MTD_ID
                       and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRow.MTDR_SuperID                                          
           left outer join TemporaryMonitoringAvailableProducts
                        on TemporaryMonitoringAvailableProducts.GuID = @guId
           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                        on TmpMonitoringAnswerRows.Guid = @guId 
                       and TmpMonitoringAnswerRows.QuestionId = MonitoringDefRowSuper.MTDR_ID  
                       and TemporaryMonitoringAvailableProducts.ProductID = TmpMonitoringAnswerRows.ProductID
                     where 1=1
                       and ( MonitoringDefRowSuper.MTDR_ID is null
                             or " +
                                                                              ParentConditionMacro + @")
                       and MonitoringDefRow.MTD_ID  = @mtdId
                       and MonitoringDefRow.MTDR_ID = @questionId";

        /// <summary>
        /// Returns rows when the question is available: it has no parent, or the parent-answer
        /// condition holds. The available products join uses only the GuID, so without an appended
        /// product condition every session product is tested and any match gives a row.
        /// </summary>
        private const string
            CheckQuestionIsAvailableForMonitoringProductStatement = @"
                    select 1 
                      from MonitoringDefRow             
           left outer join MonitoringDefRow as MonitoringDefRowSuper
                        on MonitoringDefRowSuper.MTD_ID = MonitoringDefRow.MTD_ID
                       and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRow.MTDR_SuperID                                          
           left outer join TemporaryMonitoringAvailableProducts
                        on TemporaryMonitoringAvailableProducts.GuID = @guId
           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                        on TmpMonitoringAnswerRows.Guid = @guId 
                       and TmpMonitoringAnswerRows.QuestionId = MonitoringDefRowSuper.MTDR_ID  
                       and TemporaryMonitoringAvailableProducts.ProductID = TmpMonitoringAnswerRows.ProductID
                     where 1=1
                       and ( MonitoringDefRowSuper.MTDR_ID is null
                             or " +
                                                                      ParentConditionMacro + @")
                       and MonitoringDefRow.MTD_ID  = @mtdId
                       and MonitoringDefRow.MTDR_ID = @questionId";

        /// <summary>
        /// Same test as CheckQuestionIsAvailableForMonitoringProductStatement but lists the product
        /// ids for which the question is available; append
        /// ProductConditionForCheckQuestionIsAvailableForMonitoringProductsStatement to test a
        /// given set.
        /// </summary>
        private const string
            CheckQuestionIsAvailableForMonitoringProductsStatement = @"
                    select TemporaryMonitoringAvailableProducts.ProductID as ProductID 
                      from MonitoringDefRow             
           left outer join MonitoringDefRow as MonitoringDefRowSuper
                        on MonitoringDefRowSuper.MTD_ID = MonitoringDefRow.MTD_ID
                       and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRow.MTDR_SuperID                                          
           left outer join TemporaryMonitoringAvailableProducts
                        on TemporaryMonitoringAvailableProducts.GuID = @guId
           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                        on TmpMonitoringAnswerRows.Guid = @guId 
                       and TmpMonitoringAnswerRows.QuestionId = MonitoringDefRowSuper.MTDR_ID  
                       and TemporaryMonitoringAvailableProducts.ProductID = TmpMonitoringAnswerRows.ProductID
                     where 1=1
                       and ( MonitoringDefRowSuper.MTDR_ID is null
                             or " +
                                                                       ParentConditionMacro + @")
                       and MonitoringDefRow.MTD_ID  = @mtdId
                       and MonitoringDefRow.MTDR_ID = @questionId";


        /// <summary>
        /// Appended to the single-product availability check to test one product.
        /// </summary>
        private const string
            ProductConditionForCheckQuestionIsAvailableForMonitoringProductStatement =
                @"
            and TemporaryMonitoringAvailableProducts.ProductID = @productId";

        /// <summary>
        /// Appended to the multi-product check; %ProductIds% must become a comma-separated list,
        /// and an empty list makes "in ()" fail or match nothing.
        /// </summary>
        private const string
            ProductConditionForCheckQuestionIsAvailableForMonitoringProductsStatement =
                @"
            and TemporaryMonitoringAvailableProducts.ProductID in (%ProductIds%)";


        /// <summary>
        /// Token for the product id list in
        /// ProductConditionForCheckQuestionIsAvailableForMonitoringProductsStatement.
        /// </summary>
        private const string ProductIdsMacro = @"%ProductIds%";

        private const string
            InsertTmpMonitoringProductCategoryRowsFromMonitoringAnsOutInitProdCatStatement =
                @"
         insert into TemporaryMonitoringAnswerProductCategoryRows (
         GuID,
         QuestionID, 
         ProductCategoryID,
         Answer,
         AutomaticAnswer)
         select @guId,
                MonitoringDefRow.MTDR_ID,
                MonitoringProdCat.PRC_ID,
                null,
                null
           from MonitoringAnsRowProdCat
                join ProdCat as ProdCatMonitoringAnsRowProdCat
                  on ProdCatMonitoringAnsRowProdCat.PRC_ID = MonitoringAnsRowProdCat.PRC_ID
                join ProdCat as MonitoringProdCat
                  on ProdCatMonitoringAnsRowProdCat.PRC_IDPath like MonitoringProdCat.PRC_IDPath || '%'
                join MonitoringDefRow
                  on MonitoringDefRow.MTD_ID = @mtdId
                 and MonitoringDefRow.MTDR_AnsType in (@QShareOfShelf, @QOutOfStock, @QDistribution, @QLinearSpace)
                left outer join TemporaryMonitoringAnswerProductCategoryRows
                  on TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
                 and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = MonitoringProdCat.PRC_ID
                 and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = MonitoringDefRow.MTDR_ID
          where MonitoringAnsRowProdCat.MTA_ID = @mtaId
            and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID is null
          group by MonitoringProdCat.PRC_ID, MonitoringDefRow.MTDR_ID";

        private const string UpdateTmpMonitoringProductCategoryRowsStatement = @"
         update TemporaryMonitoringAnswerProductCategoryRows 
            set AutomaticAnswer = (select MonitoringAnsRowProdCat.MTARPRC_AutomaticAnswer
                                     from MonitoringAnsRowProdCat
                                    where MonitoringAnsRowProdCat.MTA_ID = @monitoringAnswerId
                                      and MonitoringAnsRowProdCat.MTDR_ID = QuestionID
                                      and MonitoringAnsRowProdCat.PRC_ID = ProductCategoryID),
                Answer = (select MonitoringAnsRowProdCat.MTARPRC_Answer
                              from MonitoringAnsRowProdCat
                           where MonitoringAnsRowProdCat.MTA_ID = @monitoringAnswerId
                              and MonitoringAnsRowProdCat.MTDR_ID = QuestionID
                              and MonitoringAnsRowProdCat.PRC_ID = ProductCategoryID),
                UserActionID = (select MonitoringAnsRowProdCat.MTARPRC_UserAction
                                  from MonitoringAnsRowProdCat
                                 where MonitoringAnsRowProdCat.MTA_ID = @monitoringAnswerId
                                   and MonitoringAnsRowProdCat.MTDR_ID = QuestionID
                                   and MonitoringAnsRowProdCat.PRC_ID = ProductCategoryID),
                TargetDescription = (select coalesce(MonitoringAnsRowProdCat.MTARPRC_TargetDescription, TargetDescription)
                                       from ProdCat
                                          left outer join MonitoringAnsRowProdCat
                                            on MonitoringAnsRowProdCat.MTA_ID = @monitoringAnswerId
                                           and MonitoringAnsRowProdCat.MTDR_ID = QuestionID
                                           and MonitoringAnsRowProdCat.PRC_ID = ProdCat.PRC_ID
                                      where ProdCat.PRC_ID = ProductCategoryID),
                TargetValue = (select coalesce(MonitoringAnsRowProdCat.MTARPRC_TargetValue, TargetValue)
                                 from ProdCat
                                    left outer join MonitoringAnsRowProdCat
                                      on MonitoringAnsRowProdCat.MTA_ID = @monitoringAnswerId
                                     and MonitoringAnsRowProdCat.MTDR_ID = QuestionID
                                     and MonitoringAnsRowProdCat.PRC_ID = ProdCat.PRC_ID
                                where ProdCat.PRC_ID = ProductCategoryID)
          where GuID = @guId";

        /// <summary>
        /// Adds category rows for every ancestor of the categories of products in the stored
        /// answer, for share-of-shelf, out-of-stock and distribution questions, with the stored
        /// automatic answer and targets where present and null otherwise.
        /// </summary>
        private const string InsertTmpMonitoringProductCategoryRowsAutomatiAnswersStatement = @"
         insert into TemporaryMonitoringAnswerProductCategoryRows (
            GuID,
            QuestionID, 
            ProductCategoryID,
            AutomaticAnswer,
            TargetDescription,
            TargetValue)
         select distinct @guId,
                MonitoringDefRow.MTDR_ID,
                MonitoringProdCat.PRC_ID,
                MonitoringAnsRowProdCat.MTARPRC_AutomaticAnswer,
                MonitoringAnsRowProdCat.MTARPRC_TargetDescription,
                MonitoringAnsRowProdCat.MTARPRC_TargetValue
           from MonitoringAns
                join MonitoringAnsRow
                  on MonitoringAnsRow.MTA_ID = MonitoringAns.MTA_ID
                join Product
                  on Product.PRD_ID = MonitoringAnsRow.PRD_ID
                join ProdCat as ProdCatMonitoringAnsRowProdCat
                  on ProdCatMonitoringAnsRowProdCat.PRC_ID = Product.PRC_ID
                join ProdCat as MonitoringProdCat
                  on ProdCatMonitoringAnsRowProdCat.PRC_IDPath like MonitoringProdCat.PRC_IDPath || '%'
                join MonitoringDefRow
                  on MonitoringDefRow.MTD_ID = MonitoringAns.MTD_ID
                 and MonitoringDefRow.MTDR_AnsType in (@QShareOfShelf, @QOutOfStock, @QDistribution)
                left outer join MonitoringAnsRowProdCat
                  on MonitoringAnsRowProdCat.MTA_ID = MonitoringAns.MTA_ID
                 and MonitoringAnsRowProdCat.MTDR_ID = MonitoringDefRow.MTDR_ID
                 and MonitoringAnsRowProdCat.PRC_ID = MonitoringProdCat.PRC_ID
                left outer join TemporaryMonitoringAnswerProductCategoryRows
                  on TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
                 and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = MonitoringProdCat.PRC_ID
                 and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = MonitoringDefRow.MTDR_ID
          where MonitoringAns.MTA_ID = @monitoringAnswerId
            and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID is null";

        /// <summary>
        /// Refreshes category automatic answers from the stored answer, null where none is stored;
        /// targets are taken from storage only when still null in the session.
        /// </summary>
        private const string
            UpdateTmpMonitoringProductCategoryRowsAutomatiAnswersStatement = @"
         update TemporaryMonitoringAnswerProductCategoryRows 
            set AutomaticAnswer = (select MonitoringAnsRowProdCat.MTARPRC_AutomaticAnswer
                                     from MonitoringAnsRowProdCat
                                    where MonitoringAnsRowProdCat.MTA_ID = @monitoringAnswerId
                                      and MonitoringAnsRowProdCat.MTDR_ID = QuestionID
                                      and MonitoringAnsRowProdCat.PRC_ID = ProductCategoryID),
                TargetDescription = case when TargetDescription is not null
                                      then TargetDescription
                                      else (select MonitoringAnsRowProdCat.MTARPRC_TargetDescription
                                              from MonitoringAnsRowProdCat
                                             where MonitoringAnsRowProdCat.MTA_ID = @monitoringAnswerId
                                               and MonitoringAnsRowProdCat.MTDR_ID = QuestionID
                                               and MonitoringAnsRowProdCat.PRC_ID = ProductCategoryID)
                                    end,
                TargetValue = case when TargetValue is not null
                                then TargetValue
                                else (select MonitoringAnsRowProdCat.MTARPRC_TargetValue
                                        from MonitoringAnsRowProdCat
                                       where MonitoringAnsRowProdCat.MTA_ID = @monitoringAnswerId
                                         and MonitoringAnsRowProdCat.MTDR_ID = QuestionID
                                         and MonitoringAnsRowProdCat.PRC_ID = ProductCategoryID)
                              end
          where GuID = @guId";

        /// <summary>
        /// Loads stored brand answers and automatic answers into all session brand rows; brands
        /// without a stored row get nulls in both.
        /// </summary>
        private const string UpdateTmpMonitoringProductBrandRowsStatement = @"
         update TemporaryMonitoringAnswerProductBrandRows 
            set AutomaticAnswer = (select MonitoringAnsRowBrandHierarchy.MTARBH_AutomaticAnswer
                                     from MonitoringAnsRowBrandHierarchy
                                    where MonitoringAnsRowBrandHierarchy.MTA_ID = @monitoringAnswerId
                                      and MonitoringAnsRowBrandHierarchy.MTDR_ID = QuestionID
                                      and MonitoringAnsRowBrandHierarchy.HIE_ID = ProductBrandHierarchyID
                                      and MonitoringAnsRowBrandHierarchy.HIN_ID = ProductBrandID),
                Answer = (select MonitoringAnsRowBrandHierarchy.MTARBH_Answer
                              from MonitoringAnsRowBrandHierarchy
                           where MonitoringAnsRowBrandHierarchy.MTA_ID = @monitoringAnswerId
                              and MonitoringAnsRowBrandHierarchy.MTDR_ID = QuestionID
                              and MonitoringAnsRowBrandHierarchy.HIE_ID = ProductBrandHierarchyID
                              and MonitoringAnsRowBrandHierarchy.HIN_ID = ProductBrandID)
          where GuID = @guId";

        /// <summary>
        /// Loads stored classification answers into all session classification rows, matched by
        /// question, codelist id and key; missing ones become null.
        /// </summary>
        private const string UpdateTmpMonitoringProductClassificationRowsStatement = @"
         update TemporaryMonitoringAnswerProductClassificationRows
            set AutomaticAnswer = (select MonitoringAnsRowProductClassification.MTARPC_AutomaticAnswer
                                     from MonitoringAnsRowProductClassification
                                    where MonitoringAnsRowProductClassification.MTA_ID = @monitoringAnswerId
                                      and MonitoringAnsRowProductClassification.MTDR_ID = QuestionID
                                      and MonitoringAnsRowProductClassification.CL_ID = CodelistID
                                      and MonitoringAnsRowProductClassification.CL_Key = CodelistKey),
                Answer = (select MonitoringAnsRowProductClassification.MTARPC_Answer
                              from MonitoringAnsRowProductClassification
                           where MonitoringAnsRowProductClassification.MTA_ID = @monitoringAnswerId
                              and MonitoringAnsRowProductClassification.MTDR_ID = QuestionID
                              and MonitoringAnsRowProductClassification.CL_ID = CodelistID
                              and MonitoringAnsRowProductClassification.CL_Key = CodelistKey)
          where GuID = @guId";

        /// <summary>
        /// Sets the manual answer of one brand row; both brand id and hierarchy id are part of the
        /// key.
        /// </summary>
        private const string UpdateTmpMonitoringProductBrandRowAnswerStatement =
            @"
         update TemporaryMonitoringAnswerProductBrandRows 
            set Answer = @answer
          where GuID = @guId
            and QuestionID = @questionId
            and ProductBrandID = @productBrandId
            and ProductBrandHierarchyID = @productBrandHierarchyId";

        /// <summary>
        /// Sets the automatic answer of one brand row, leaving the manual answer as it is.
        /// </summary>
        private const string
            UpdateTmpMonitoringProductBrandRowAutomaticAnswerStatement = @"
         update TemporaryMonitoringAnswerProductBrandRows 
            set AutomaticAnswer = @automaticAnswer
          where GuID = @guId
            and QuestionID = @questionId
            and ProductBrandID = @productBrandId
            and ProductBrandHierarchyID = @productBrandHierarchyId";

        /// <summary>
        /// Sets the automatic answer of one classification row; the parameter names differ from
        /// UpdateTmpMonitoringProductCodelistRowAnswerStatement.
        /// </summary>
        private const string
            UpdateTmpMonitoringProductCodelistRowAutomaticAnswerStatement =
                @"
         update TemporaryMonitoringAnswerProductClassificationRows 
            set AutomaticAnswer = @automaticAnswer
          where GuID = @guId
            and QuestionID = @questionId
            and CodelistID = @codelistInternalId
            and CodelistKey = @codelistItemInternalId";

        private const string UpdateTmpMonitoringProductCodelistRowAnswerStatement =
            @"
         update TemporaryMonitoringAnswerProductClassificationRows
            set Answer = @answer
          where GuID = @guId
            and QuestionID = @questionId
            and CodelistID = @codelistId
            and CodelistKey = @codelistKey";

        /// <summary>
        /// Sets the manual answer of one category row.
        /// </summary>
        private const string UpdateTmpMonitoringProductCategoryRowAnswerStatement =
            @"
         update TemporaryMonitoringAnswerProductCategoryRows 
            set Answer = @answer
          where GuID = @guId
            and QuestionID = @questionId
            and ProductCategoryID = @productCatId";

        /// <summary>
        /// Sets the automatic answer of one category row.
        /// </summary>
        private const string
            UpdateTmpMonitoringProductCategoryRowAutomaticAnswerStatement =
                @"
         update TemporaryMonitoringAnswerProductCategoryRows 
            set AutomaticAnswer = @automaticAnswer
          where GuID = @guId
            and QuestionID = @questionId
            and ProductCategoryID = @productCatId";

        /// <summary>
        /// Reads the total-space answer of a category (manual before automatic); null or no row
        /// when none is set.
        /// </summary>
        private const string GetTotalSpaceAnswerOnCategoryStatement =
            @"
         select coalesce(TotalSpaceAnswer.Answer, TotalSpaceAnswer.AutomaticAnswer)
         from TemporaryMonitoringAnswerProductCategoryRows as TotalSpaceAnswer
         where TotalSpaceAnswer.GuID = @guId
               and TotalSpaceAnswer.QuestionID = @totalSpaceQuestionId
               and TotalSpaceAnswer.ProductCategoryID = @categoryId";

        /// <summary>
        /// Reads one product's answer with the automatic answer as fallback.
        /// </summary>
        private const string GetAnswerOrAutomaticAnswerStatement =
            @"
         select coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer)
         from TemporaryMonitoringAnswerRows
         where TemporaryMonitoringAnswerRows.GuID = @guId
               and TemporaryMonitoringAnswerRows.QuestionID = @questionId
               and TemporaryMonitoringAnswerRows.ProductID = @productId";

        /// <summary>
        /// Product space for category share of shelf. Without a total answer on the category it
        /// sums product answers of the total-space question for non-competitive products whose own
        /// category row has a value and lies in the subtree; with one it sums all non-competitive
        /// available products in the subtree, 0 if all are empty. Example: products answering 30
        /// and 20 plus a flagged competitor give 50. No row without a category row.
        /// </summary>
        private const string
            GetProductSpaceForShareOfShelfOnCategoriesStatement =
                @"
         select case 
                  when coalesce(TotalSpaceAnswer.Answer, TotalSpaceAnswer.AutomaticAnswer) is null
                  then (select sum(cast(coalesce(ProductAnswer.Answer, ProductAnswer.AutomaticAnswer) as numeric))
                        from TemporaryMonitoringAnswerRows as ProductAnswer
                             join Product
                                  on Product.PRD_ID = ProductAnswer.ProductId
                             join TemporaryMonitoringAnswerProductCategoryRows as ChildCategoryAnswer
                                  on ChildCategoryAnswer.ProductCategoryId = Product.PRC_ID
                                     and ChildCategoryAnswer.GuID = ProductAnswer.GuID
                                     and ChildCategoryAnswer.QuestionID = ProductAnswer.QuestionID
                             join ProdCat as ChildCategory
                                  on ChildCategory.PRC_ID = ChildCategoryAnswer.ProductCategoryId
                                     and ChildCategory.PRC_IDPath like Category.PRC_IDPath || '%'
                        where ProductAnswer.GuID = @guId
                              and ProductAnswer.QuestionID = @totalSpaceQuestionId
                              and not coalesce(ChildCategoryAnswer.Answer, ChildCategoryAnswer.AutomaticAnswer) is null
                              and ((Product.PRD_Flags & @flagCompetetive) = 0))
                  else (coalesce((select sum(cast(coalesce(ProductAnswer.Answer, ProductAnswer.AutomaticAnswer) as numeric))
                        from TemporaryMonitoringAvailableProducts as AvailableProducts
                           left join TemporaryMonitoringAnswerRows as ProductAnswer
                                 on AvailableProducts.ProductId = ProductAnswer.ProductId
                                 and AvailableProducts.GuID = ProductAnswer.GuID
                                 and ProductAnswer.QuestionID = @totalSpaceQuestionId
                           join Product
                                 on Product.PRD_ID = AvailableProducts.ProductId
                        where AvailableProducts.GuID = @guId
                              and AvailableProducts.CategoryIdPath like Category.PRC_IDPath || '%'
                              and ((Product.PRD_Flags & @flagCompetetive) = 0)), 0))
                end
         from TemporaryMonitoringAnswerProductCategoryRows as TotalSpaceAnswer
              join ProdCat as Category
                   on Category.PRC_ID = TotalSpaceAnswer.ProductCategoryID
         where TotalSpaceAnswer.GuID = @guId
               and TotalSpaceAnswer.QuestionID = @totalSpaceQuestionId
               and TotalSpaceAnswer.ProductCategoryID = @categoryId";

        private const string UpdateTmpMonitoringProductCategoryRowShareOfShelfOnCategoriesStatement = @"
         update TemporaryMonitoringAnswerProductCategoryRows 
            set Answer = @calculatedAnswer
          where GuID = @guId
            and QuestionID = (
                  select MonitoringDefRow.MTDR_ID
                  from MonitoringDefRow
                     join TemporaryMonitoringAnswer
                        on TemporaryMonitoringAnswer.MonitoringID = MonitoringDefRow.MTD_ID
                           and TemporaryMonitoringAnswer.GuID = @guId
                  where MonitoringDefRow.MTDR_AnsType = @shareOfShelfQuestionType
                        and MonitoringDefRow.MTDR_InitType = @initializationType
                  limit 1)
            and ProductCategoryID = @productCatId";

        /// <summary>
        /// Brand version of GetTotalSpaceAnswerOnCategoryStatement, keyed by hierarchy and brand
        /// id.
        /// </summary>
        private const string GetTotalSpaceAnswerOnBrandStatement = @"
         select coalesce(TotalSpaceAnswer.Answer, TotalSpaceAnswer.AutomaticAnswer)
         from TemporaryMonitoringAnswerProductBrandRows as TotalSpaceAnswer
         where TotalSpaceAnswer.GuID = @guId
               and TotalSpaceAnswer.QuestionID = @totalSpaceQuestionId
               and TotalSpaceAnswer.ProductBrandHierarchyID = @brandHierarchyId
               and TotalSpaceAnswer.ProductBrandID = @brandId";

        /// <summary>
        /// Codelist version of GetTotalSpaceAnswerOnCategoryStatement, keyed by codelist id and
        /// item key.
        /// </summary>
        private const string GetTotalSpaceAnswerOnCodelistStatement = @"
         select coalesce(TotalSpaceAnswer.Answer, TotalSpaceAnswer.AutomaticAnswer)
         from TemporaryMonitoringAnswerProductClassificationRows as TotalSpaceAnswer
         where TotalSpaceAnswer.GuID = @guId
               and TotalSpaceAnswer.QuestionID = @totalSpaceQuestionId
               and TotalSpaceAnswer.CodelistID = @codelistInternalId
               and TotalSpaceAnswer.CodelistKey = @codelistItemInternalId";

        /// <summary>
        /// Brand version of the category share-of-shelf space: the no-total branch reaches brand
        /// rows through Prod2Hierarchy and checks descendants by HIN_IDPath prefix; the other
        /// branch uses the session's BrandIdPath. Competitive products are excluded and an empty
        /// sum becomes 0 in the second branch.
        /// </summary>
        private const string GetProductSpaceForShareOfShelfOnBrandsStatement =
            @"
         select case 
                  when coalesce(TotalSpaceAnswer.Answer, TotalSpaceAnswer.AutomaticAnswer) is null
                  then (select sum(cast(coalesce(ProductAnswer.Answer, ProductAnswer.AutomaticAnswer) as numeric))
                        from TemporaryMonitoringAnswerRows as ProductAnswer
                             join Product
                                  on Product.PRD_ID = ProductAnswer.ProductId
                             join Prod2Hierarchy
                                  on Prod2Hierarchy.PRD_ID = Product.PRD_ID
                             join TemporaryMonitoringAnswerProductBrandRows as ChildBrandAnswer
                                  on ChildBrandAnswer.ProductBrandHierarchyID = Prod2Hierarchy.HIE_ID
                                     and ChildBrandAnswer.ProductBrandID = Prod2Hierarchy.HIN_ID
                                     and ChildBrandAnswer.GuID = ProductAnswer.GuID
                                     and ChildBrandAnswer.QuestionID = ProductAnswer.QuestionID
                             join HierarchyNode as ChildBrand
                                  on ChildBrand.HIE_ID = ChildBrandAnswer.ProductBrandHierarchyID
                                     and ChildBrand.HIN_ID = ChildBrandAnswer.ProductBrandID
                                     and ChildBrand.HIN_IDPath like Brand.HIN_IDPath || '%'
                        where ProductAnswer.GuID = @guId
                              and ProductAnswer.QuestionID = @totalSpaceQuestionId
                              and not coalesce(ChildBrandAnswer.Answer, ChildBrandAnswer.AutomaticAnswer) is null
                              and ((Product.PRD_Flags & @flagCompetetive) = 0))
                  else (coalesce((select sum(cast(coalesce(ProductAnswer.Answer, ProductAnswer.AutomaticAnswer) as numeric))
                        from TemporaryMonitoringAvailableProducts as AvailableProducts
                        left join TemporaryMonitoringAnswerRows as ProductAnswer
                              on AvailableProducts.ProductId = ProductAnswer.ProductId
                              and AvailableProducts.GuID = ProductAnswer.GuID
                              and ProductAnswer.QuestionID = @totalSpaceQuestionId
                        join Product
                          on Product.PRD_ID = AvailableProducts.ProductId
                        where AvailableProducts.GuID = @guId
                              and AvailableProducts.BrandIdPath like Brand.HIN_IDPath || '%'
                              and ((Product.PRD_Flags & @flagCompetetive) = 0)), 0))
                end
         from TemporaryMonitoringAnswerProductBrandRows as TotalSpaceAnswer
              join HierarchyNode as Brand
                   on Brand.HIE_ID = TotalSpaceAnswer.ProductBrandHierarchyID
                      and Brand.HIN_ID = TotalSpaceAnswer.ProductBrandID
         where TotalSpaceAnswer.GuID = @guId
               and TotalSpaceAnswer.QuestionID = @totalSpaceQuestionId
               and TotalSpaceAnswer.ProductBrandID = @brandId
               and TotalSpaceAnswer.ProductBrandHierarchyID = @brandHierarchyId";

        /// <summary>
        /// Codelist version of the share-of-shelf space; both branches compare the product's
        /// codelist column, put in place of %PRODUCT_CODELIST_FIELD%, with the item key instead of
        /// walking a tree.
        /// </summary>
        private const string GetProductSpaceForShareOfShelfOnCodelistStatement =
            @"
      select case
           when coalesce(TotalSpaceAnswer.Answer, TotalSpaceAnswer.AutomaticAnswer) is null
               then (select sum(cast(coalesce(ProductAnswer.Answer, ProductAnswer.AutomaticAnswer) as numeric))
                     from TemporaryMonitoringAnswerRows as ProductAnswer
                              join Product
                                   on Product.PRD_ID = ProductAnswer.ProductId
                     where ProductAnswer.GuID = @guId
                       and ProductAnswer.QuestionID = @totalSpaceQuestionId
                       and %PRODUCT_CODELIST_FIELD% = @codelistItemInternalId
                       and ((Product.PRD_Flags & @flagCompetetive) = 0))
           else (coalesce((select sum(cast(coalesce(ProductAnswer.Answer, ProductAnswer.AutomaticAnswer) as numeric))
                           from TemporaryMonitoringAvailableProducts as AvailableProducts
                                    left join TemporaryMonitoringAnswerRows as ProductAnswer
                                              on AvailableProducts.ProductId = ProductAnswer.ProductId
                                                  and AvailableProducts.GuID = ProductAnswer.GuID
                                                  and ProductAnswer.QuestionID = @totalSpaceQuestionId
                                    join Product
                                         on Product.PRD_ID = AvailableProducts.ProductId
                           where AvailableProducts.GuID = @guId
                             and %PRODUCT_CODELIST_FIELD% = @codelistItemInternalId
                             and ((Product.PRD_Flags & @flagCompetetive) = 0)), 0))
           end
        from TemporaryMonitoringAnswerProductClassificationRows as TotalSpaceAnswer
        where TotalSpaceAnswer.GuID = @guId
          and TotalSpaceAnswer.QuestionID = @totalSpaceQuestionId
          and TotalSpaceAnswer.CodelistID = @codelistInternalId
          and TotalSpaceAnswer.CodelistKey = @codelistItemInternalId";

        /// <summary>
        /// Writes a computed share of shelf into a brand row; the question is chosen as in the
        /// category version.
        /// </summary>
        private const string UpdateTmpMonitoringProductCategoryRowShareOfShelfOnBrandsStatement =
            @"
         update TemporaryMonitoringAnswerProductBrandRows 
            set Answer = @calculatedAnswer
          where GuID = @guId
            and QuestionID = (
                  select MonitoringDefRow.MTDR_ID
                  from MonitoringDefRow
                     join TemporaryMonitoringAnswer
                        on TemporaryMonitoringAnswer.MonitoringID = MonitoringDefRow.MTD_ID
                           and TemporaryMonitoringAnswer.GuID = @guId
                  where MonitoringDefRow.MTDR_AnsType = @shareOfShelfQuestionType
                        and MonitoringDefRow.MTDR_InitType = @initializationType
                  limit 1)
            and ProductBrandId = @productBrandId
            and ProductBrandHierarchyId = @productBrandHierarchyId";

        /// <summary>
        /// Writes a computed share of shelf into a classification row; the question is chosen as in
        /// the category version.
        /// </summary>
        private const string UpdateTmpMonitoringProductCategoryRowShareOfShelfOnCodelistStatement =
            @"
         update TemporaryMonitoringAnswerProductClassificationRows 
            set Answer = @calculatedAnswer
          where GuID = @guId
            and QuestionID = (
                  select MonitoringDefRow.MTDR_ID
                  from MonitoringDefRow
                     join TemporaryMonitoringAnswer
                        on TemporaryMonitoringAnswer.MonitoringID = MonitoringDefRow.MTD_ID
                           and TemporaryMonitoringAnswer.GuID = @guId
                  where MonitoringDefRow.MTDR_AnsType = @shareOfShelfQuestionType
                        and MonitoringDefRow.MTDR_InitType = @initializationType
                  limit 1)
            and CodelistID = @codelistInternalId
            and CodelistKey = @codelistItemInternalId";

        /// <summary>
        /// Sets the user action of one category row.
        /// </summary>
        private const string
            UpdateTmpMonitoringProductCategoryRowUserActionStatement = @"
         update TemporaryMonitoringAnswerProductCategoryRows 
            set UserActionID = @userActionId
          where GuID = @guId
            and QuestionID = @questionId
            and ProductCategoryID = @productCatId";

        /// <summary>
        /// Clears all category rows of a session.
        /// </summary>
        private const string
            DeleteTemporaryAnswerProductCategoryRowsStatement =
                @"
         delete from TemporaryMonitoringAnswerProductCategoryRows
         where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId ";


        /// <summary>
        /// Clears all brand rows of a session.
        /// </summary>
        private const string
            DeleteTemporaryAnswerProductBrandRowsStatement =
                @"
         delete from TemporaryMonitoringAnswerProductBrandRows
         where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId ";

        /// <summary>
        /// Clears all classification rows of a session.
        /// </summary>
        private const string
            DeleteTemporaryAnswerProductClassificationRowsStatement =
                @"
         delete from TemporaryMonitoringAnswerProductClassificationRows
         where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId ";

        /// <summary>
        /// Reads the manual answer of one category row; no row when it is missing.
        /// </summary>
        private const string
            SelectMonitoringProductCategoryRowAnswerStatement = @"
         select TemporaryMonitoringAnswerProductCategoryRows.Answer as Answer
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId  
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = @productCatId";

        /// <summary>
        /// Reads the automatic answer of one category row.
        /// </summary>
        private const string
            SelectMonitoringProductCategoryRowAutomaticAnswerStatement =
                @"
         select TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer as AutomaticAnswer
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId  
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = @productCatId";

        /// <summary>
        /// Reads the manual answer of one brand row.
        /// </summary>
        private const string SelectMonitoringProductBrandRowAnswerStatement =
            @"
         select TemporaryMonitoringAnswerProductBrandRows.Answer as Answer
           from TemporaryMonitoringAnswerProductBrandRows
          where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId  
            and TemporaryMonitoringAnswerProductBrandRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = @productBrandId
            and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = @productBrandHierarchyId";

        private const string
            SelectMonitoringProductCodelistRowAnswerStatement = @"
         select (case when(@automaticAnswer) 
                     then TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer 
                     else TemporaryMonitoringAnswerProductClassificationRows.Answer 
                end) as Answer
           from TemporaryMonitoringAnswerProductClassificationRows
          where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId  
            and TemporaryMonitoringAnswerProductClassificationRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = @codelistInternalId
            and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = @codelistItemInternalId";

        /// <summary>
        /// Reads the automatic answer of one brand row.
        /// </summary>
        private const string
            SelectMonitoringProductBrandRowAutomaticAnswerStatement = @"
         select TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer as AutomaticAnswer
           from TemporaryMonitoringAnswerProductBrandRows
          where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId  
            and TemporaryMonitoringAnswerProductBrandRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = @productBrandId
            and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = @productBrandHierarchyId";

        /// <summary>
        /// Reads the user action of one category row.
        /// </summary>
        private const string
            SelectMonitoringProductCategoryRowUserActionStatement = @"
         select TemporaryMonitoringAnswerProductCategoryRows.UserActionID as UserActionID
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId  
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = @productCatId";

        /// <summary>
        /// Removes stored category rows with neither answer nor automatic answer; run it after
        /// UpdateAnswerProductCategoryRowsStatement, which nulls rows that have left the session.
        /// </summary>
        private const string DeleteAnswerProductCategoryRowsStatement =
            @"
         delete from MonitoringAnsRowProdCat
          where MonitoringAnsRowProdCat.MTA_ID = @mtaId
            and MonitoringAnsRowProdCat.MTARPRC_AutomaticAnswer is null 
            and MonitoringAnsRowProdCat.MTARPRC_Answer is null ";

        private const string UpdateAnswerProductCategoryRowsStatement =
            @"
         update MonitoringAnsRowProdCat
            set MTARPRC_Answer = (select TemporaryMonitoringAnswerProductCategoryRows.Answer
                                    from TemporaryMonitoringAnswerProductCategoryRows
                                    where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
                                       and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = MonitoringAnsRowProdCat.MTDR_ID
                                       and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = MonitoringAnsRowProdCat.PRC_ID),
                MTARPRC_AutomaticAnswer = (select TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer
                                    from TemporaryMonitoringAnswerProductCategoryRows
                                    where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
                                       and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = MonitoringAnsRowProdCat.MTDR_ID
                                       and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = MonitoringAnsRowProdCat.PRC_ID),
                MTARPRC_UserAction = (select TemporaryMonitoringAnswerProductCategoryRows.UserActionID
                                        from TemporaryMonitoringAnswerProductCategoryRows
                                       where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
                                         and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = MonitoringAnsRowProdCat.MTDR_ID
                                         and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = MonitoringAnsRowProdCat.PRC_ID),
                MTARPRC_TargetDescription = case when MTARPRC_TargetDescription is not null
                                              then MTARPRC_TargetDescription
                                              else (select TemporaryMonitoringAnswerProductCategoryRows.TargetDescription
                                                      from TemporaryMonitoringAnswerProductCategoryRows
                                                     where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
                                                       and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = MonitoringAnsRowProdCat.MTDR_ID
                                                       and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = MonitoringAnsRowProdCat.PRC_ID)
                                            end,
                MTARPRC_TargetValue = case when MTARPRC_TargetValue is not null
                                           then MTARPRC_TargetValue
                                           else (select TemporaryMonitoringAnswerProductCategoryRows.TargetValue
                                                   from TemporaryMonitoringAnswerProductCategoryRows
                                                  where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
                                                    and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = MonitoringAnsRowProdCat.MTDR_ID
                                                    and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = MonitoringAnsRowProdCat.PRC_ID)
                                      end
          where MonitoringAnsRowProdCat.MTA_ID = @mtaId";

        private const string InsertAnswerProductCategoryRowsStatement =
            @"
         insert into MonitoringAnsRowProdCat(
            MTA_ID, 
            MTDR_ID, 
            PRC_ID, 
            MTARPRC_Answer,
            MTARPRC_AutomaticAnswer,
            MTARPRC_UserAction,
            MTARPRC_TargetDescription,
            MTARPRC_TargetValue)
         select @mtaId,
                TemporaryMonitoringAnswerProductCategoryRows.QuestionID,
                TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID,
                TemporaryMonitoringAnswerProductCategoryRows.Answer,
                TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer,
                TemporaryMonitoringAnswerProductCategoryRows.UserActionID,
                TemporaryMonitoringAnswerProductCategoryRows.TargetDescription,
                TemporaryMonitoringAnswerProductCategoryRows.TargetValue
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and (TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer is not null or TemporaryMonitoringAnswerProductCategoryRows.Answer is not null)
            and not exists (select 1
                              from MonitoringAnsRowProdCat
                             where MonitoringAnsRowProdCat.MTA_ID = @mtaId
                               and MonitoringAnsRowProdCat.MTDR_ID = TemporaryMonitoringAnswerProductCategoryRows.QuestionID
                               and MonitoringAnsRowProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID)";

        /// <summary>
        /// Removes category rows of the session for the product's category and its ancestors, but
        /// only where no available product still falls under that category. If the product is still
        /// in TemporaryMonitoringAvailableProducts its own path keeps every row, so it must be
        /// removed from there first.
        /// </summary>
        private const string DeleteTmpMonitoringProductCategoryRowsStatement =
            @"
         delete from TemporaryMonitoringAnswerProductCategoryRows 
          where GuID = @guId
            and exists (select 1
                          from Product
                               join ProdCat as ProdCatMonitoringAnsRowProdCat
                                 on ProdCatMonitoringAnsRowProdCat.PRC_ID = Product.PRC_ID
                               join ProdCat as MonitoringProdCat
                                 on ProdCatMonitoringAnsRowProdCat.PRC_IDPath like MonitoringProdCat.PRC_IDPath || '%'
                         where Product.PRD_ID = @productId
                           and MonitoringProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID)
            and not exists (select 1
                            from TemporaryMonitoringAvailableProducts
                                 join ProdCat as MonitoringProdCat
                                   on TemporaryMonitoringAvailableProducts.CategoryIdPath like MonitoringProdCat.PRC_IDPath || '%'
                            where TemporaryMonitoringAvailableProducts.GuID = @guId
                                 and MonitoringProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID)";

        /// <summary>
        /// Brand version of DeleteTmpMonitoringProductCategoryRowsStatement: removes rows for the
        /// product's date-valid brands and their ancestors that no remaining available product
        /// falls under.
        /// </summary>
        private const string DeleteTemporaryProductBrandRowsStatement = @"
         delete from TemporaryMonitoringAnswerProductBrandRows
               where GuID = @guId
                 and exists (select 1
                                  from Hierarchy
                                       join Prod2Hierarchy
                                         on Prod2Hierarchy.HIE_ID = Hierarchy.HIE_ID
                                        and Hierarchy.HIE_IntType = @brandHierarchyType
                                       join HierarchyNode as ProductBrand
                                         on Prod2Hierarchy.HIN_ID = ProductBrand.HIN_ID
                                         and Prod2Hierarchy.HIE_ID = ProductBrand.HIE_ID
                                       join HierarchyNode as AncestorBrand
                                         on ProductBrand.HIN_IDPath like AncestorBrand.HIN_IDPath || '%'
                                        and ProductBrand.HIE_ID = AncestorBrand.HIE_ID
                                 where Prod2Hierarchy.PRD_ID = @productId
                                       and (date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDFROM is Null) 
                                       and (date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDTILL is Null)
                                       and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = AncestorBrand.HIN_ID
                                       and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = AncestorBrand.HIE_ID)
                and not exists (select 1
                                 from TemporaryMonitoringAvailableProducts
                                     join Prod2Hierarchy
                                       on Prod2Hierarchy.PRD_ID = TemporaryMonitoringAvailableProducts.ProductID
                                          and (date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDFROM is Null) 
                                          and (date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDTILL is Null)
                                     join Hierarchy
                                       on Prod2Hierarchy.HIE_ID = Hierarchy.HIE_ID
                                          and Hierarchy.HIE_IntType = @brandHierarchyType
                                     join HierarchyNode as AncestorBrand
                                       on TemporaryMonitoringAvailableProducts.BrandIdPath like AncestorBrand.HIN_IDPath || '%'
                                          and Hierarchy.HIE_ID = AncestorBrand.HIE_ID
                                 where TemporaryMonitoringAvailableProducts.GuID = @guId
                                       and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = AncestorBrand.HIN_ID
                                       and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = AncestorBrand.HIE_ID)";

        private const string SelectAllInitQuestionStatement = @"
         select MonitoringDefRow.MTDR_ID as QuestionId,
                MonitoringDefRow.MTDR_InitType as InitType,
                MonitoringDefRow.MTDR_InitParam as InitParam,
                MonitoringDefRow.MTDR_AnsType as AnsType,
                MonitoringDefRow.MTDR_SuperID as SuperId,
                MonitoringDefRow.MTDR_Condition as Condition
           from MonitoringDefRow                      
          where MonitoringDefRow.MTD_ID = @mtdId 
            and MonitoringDefRow.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice)
            and MonitoringDefRow.MTDR_InitType in (@TConstant, @THistorical, @FacingsInitializationType,
                                                   @TProductText1, @TProductText2, @TProductPrice, @TProductRPrice, @TProductDecimal1, @TProductDecimal2, @TProductInteger1, @TProductInteger2,
                                                   @TProductCodelist1, @TProductCodelist2, @TProductCodelist3, @TProductCodelist4, @TProductCodelist5, @TProductCodelist6, @TProductCodelist7, @TProductCodelist8, @TProductCodelist9, @TProductCodelist10, @TProductCodelist11, @TProductCodelist12,
                                                   @TProductGenInfo, @TProductAtCustomerGenInfo,
                                                   @TListingMinRP, @TListingMaxRP, @TListingSRP, @TListingMustList, @TListingText1, @TListingText2, @TListingDecimal1, @TListingDecimal2, @TListingInteger1, @TListingInteger2)";

        private const string SelectAllCalculatedQuestionStatement = @"
         select MonitoringDefRow.MTDR_ID as QuestionId,
                MonitoringDefRow.MTDR_InitType as InitType,
                MonitoringDefRow.MTDR_InitParam as InitParam,
                MonitoringDefRow.MTDR_AnsType as AnsType,
                MonitoringDefRow.MTDR_SuperID as SuperId,
                MonitoringDefRow.MTDR_Condition as Condition
           from MonitoringDefRow                      
          where MonitoringDefRow.MTD_ID = @mtdId 
            and MonitoringDefRow.MTDR_AnsType in (@QDecimal)
            and MonitoringDefRow.MTDR_InitType in (@TCalculated)";

        /// <summary>
        /// Lists facings questions and the linear-space questions filled from facings, giving both
        /// ids to the facings-based linear-space statements.
        /// </summary>
        private const string SelectFacingLinearSpaceInitQuestionStatement =
            @"
         select MonitoringDefRow.MTDR_ID as QuestionId,
                MonitoringDefRow.MTDR_InitType as InitType,
                MonitoringDefRow.MTDR_InitParam as InitParam,
                MonitoringDefRow.MTDR_AnsType as AnsType
           from MonitoringDefRow                      
          where MonitoringDefRow.MTD_ID = @mtdId 
            and (   (MonitoringDefRow.MTDR_AnsType in (@QFacings))
                 or (    MonitoringDefRow.MTDR_AnsType in (@QLinearSpace) 
                     and MonitoringDefRow.MTDR_InitType in (@FacingsInitializationType)
                    )
                )";

        /// <summary>
        /// Appended to the question lists to take only questions with a parent.
        /// </summary>
        private const string OnlyInitQuestionWithSuperIDStatement =
            @"
           and MonitoringDefRow.MTDR_SuperID is not null";

        /// <summary>
        /// Appended to the question lists to take only questions without a parent, so parents can
        /// be initialised before dependent questions.
        /// </summary>
        private const string OnlyInitQuestionWithoutSuperIDStatement =
            @"
           and MonitoringDefRow.MTDR_SuperID is null";

        /// <summary>
        /// Sets each category row's automatic answer to the average product answer in its subtree
        /// times 100. Example: answers 1, 0, 1, 1 give 3/4 × 100 = 75; products without an answer
        /// are left out of both sum and count, and a subtree with none gives null. Without appended
        /// conditions every category row of the session is recalculated.
        /// </summary>
        private const string
            UpdateTmpMonitoringRecalculateAnswersProductCategoryRowsDistributionOrOutOfStockStatement
                = @"
         update TemporaryMonitoringAnswerProductCategoryRows
            set AutomaticAnswer = (select ((sum(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) * 1.0000) / count(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer))) * 100)
                                     from TemporaryMonitoringAnswerRows
                                          join Product
                                            on Product.PRD_ID = TemporaryMonitoringAnswerRows.ProductID
                                          join ProdCat as MonitoringProdCat
                                            on MonitoringProdCat.PRC_ID = Product.PRC_ID
                                    where TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAnswerProductCategoryRows.GuID
                                      and TemporaryMonitoringAnswerRows.QuestionID = TemporaryMonitoringAnswerProductCategoryRows.QuestionID
                                      and MonitoringProdCat.PRC_IDPath like (select TmpProdCatMonRow.PRC_IDPath
                                                                               from ProdCat as TmpProdCatMonRow
                                                                              where TmpProdCatMonRow.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID) || '%'
                                   )
           where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId";

        /// <summary>
        /// For distribution questions keeps the user action only while the category's automatic
        /// answer is below a non-null target; otherwise it is cleared.
        /// </summary>
        private const string
            UpdateTmpMonitoringRecalculateUserActionProductCategoryRowsDistributionStatement
                = @"
         update TemporaryMonitoringAnswerProductCategoryRows
            set UserActionID = case when (    (TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer is not null) 
                                          and (TemporaryMonitoringAnswerProductCategoryRows.TargetValue is not null) 
                                          and (TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer < TemporaryMonitoringAnswerProductCategoryRows.TargetValue))
                                 then TemporaryMonitoringAnswerProductCategoryRows.UserActionID
                                 else null
                               end                        
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID in (select MonitoringDefRow.MTDR_ID
                                                                              from MonitoringDefRow
                                                                             where MonitoringDefRow.MTD_ID = @monitoringId
                                                                               and MonitoringDefRow.MTDR_AnsType = @QDistribution)";

        /// <summary>
        /// For out-of-stock questions keeps the user action only while the automatic answer is
        /// above the target, the reverse of the distribution rule.
        /// </summary>
        private const string
            UpdateTmpMonitoringRecalculateUserActionProductCategoryRowsOutOfStockStatement
                = @"
         update TemporaryMonitoringAnswerProductCategoryRows
            set UserActionID = case when (   (TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer is not null) 
                                          and (TemporaryMonitoringAnswerProductCategoryRows.TargetValue is not null) 
                                          and (TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer > TemporaryMonitoringAnswerProductCategoryRows.TargetValue))
                                 then TemporaryMonitoringAnswerProductCategoryRows.UserActionID
                                 else null
                               end  
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID in (select MonitoringDefRow.MTDR_ID
                                                                              from MonitoringDefRow
                                                                             where MonitoringDefRow.MTD_ID = @monitoringId
                                                                               and MonitoringDefRow.MTDR_AnsType = @QOutOfStock)";

        /// <summary>
        /// Appended to the recalculation so only distribution and out-of-stock category rows
        /// change.
        /// </summary>
        private const string
            UpdateConditionForRecalculteTmpMonitoringProductCategoryRowsOnlyOutOfStock =
                @"
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID in (select MonitoringDefRow.MTDR_ID
                                                                              from MonitoringDefRow
                                                                             where MonitoringDefRow.MTD_ID = @monitoringId
                                                                               and MonitoringDefRow.MTDR_AnsType in (@QDistribution, @QOutOfStock))";

        private const string
            UpdateConditionForRecalculteTmpMonitoringProductCategoryRowsOnlyQuestion =
                @"
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @qustionId";

        /// <summary>
        /// Appended to the recalculation to limit it to the product's category and its ancestors:
        /// instr(...) = 1 holds when the row's category path is a prefix of the product's category
        /// path.
        /// </summary>
        private const string
            UpdateConditionForRecalculteTmpMonitoringProductCategoryRowsOnlyCategory =
                @"
            and instr((select ProdCat.PRC_IDPath
                         from Product
                           join ProdCat
                             on ProdCat.PRC_ID = Product.PRC_ID 
                        where Product.PRD_ID = @productId), (select ProdCat.PRC_IDPath
                                                               from ProdCat
                                                              where ProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID)) = 1";


        private const string
            InsertHistoricalMonitoringProductCategoriesStatement = @"
         insert into TemporaryMonitoringAnswerProductCategoryRows (
            GuID,
            QuestionID, 
            ProductCategoryID,
            Answer,
            AutomaticAnswer,
            UserActionID,
            TargetDescription,
            TargetValue)
         select @guId,
                MonitoringAnsRowProdCat.MTDR_ID,
                MonitoringAnsRowProdCat.PRC_ID,
                MonitoringAnsRowProdCat.MTARPRC_Answer,
                MonitoringAnsRowProdCat.MTARPRC_AutomaticAnswer,
                MonitoringAnsRowProdCat.MTARPRC_UserAction,
                MonitoringAnsRowProdCat.MTARPRC_TargetDescription,
                MonitoringAnsRowProdCat.MTARPRC_TargetValue
           from MonitoringAnsRowProdCat
          where MonitoringAnsRowProdCat.MTA_ID = @monitoringAnswerId";

        /// <summary>
        /// Latest stored category answer for the customer, by MLA_LastAnswerDate; embedded through
        /// AutomaticAnswerForHierarchiesMacro.
        /// </summary>
        private const string SelectLastAnswerProdCatStatement = @"
         select MonitoringLastAnswerProdCat.MLA_LastAnswer 
           from MonitoringLastAnswerProdCat
          where MonitoringLastAnswerProdCat.MTD_ID = MonitoringDefRow.MTD_ID
            and MonitoringLastAnswerProdCat.MTDR_ID = MonitoringDefRow.MTDR_ID
            " + AutomaticAnswerForHierarchiesFollowUserMacro + @"
            and MonitoringLastAnswerProdCat.CUS_ID = @cusId
            and MonitoringLastAnswerProdCat.PRC_ID = ProdCat.PRC_ID
       order by MonitoringLastAnswerProdCat.MLA_LastAnswerDate DESC
          limit 1";

        /// <summary>
        /// Replacement for AutomaticAnswerForHierarchiesFollowUserMacro that limits category last
        /// answers to one user.
        /// </summary>
        private const string
            LastAnswerProdCatFollowUserConditionStatement = @"
         and MonitoringLastAnswerProdCat.USR_ID = @usrId";


        /// <summary>
        /// Removes stored brand rows without any value; rows emptied by
        /// UpdateAnswerProductBrandRowsStatement are caught only when this runs afterwards.
        /// </summary>
        private const string DeleteAnswerProductBrandRowsStatement =
            @"
         delete from MonitoringAnsRowBrandHierarchy
          where MonitoringAnsRowBrandHierarchy.MTA_ID = @mtaId
            and MonitoringAnsRowBrandHierarchy.MTARBH_AutomaticAnswer is null 
            and MonitoringAnsRowBrandHierarchy.MTARBH_Answer is null ";

        private const string UpdateAnswerProductBrandRowsStatement =
            @"
         update MonitoringAnsRowBrandHierarchy
            set MTARBH_Answer = (select TemporaryMonitoringAnswerProductBrandRows.Answer
                                    from TemporaryMonitoringAnswerProductBrandRows
                                    where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
                                       and TemporaryMonitoringAnswerProductBrandRows.QuestionID = MonitoringAnsRowBrandHierarchy.MTDR_ID
                                       and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = MonitoringAnsRowBrandHierarchy.HIN_ID
                                       and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = MonitoringAnsRowBrandHierarchy.HIE_ID),
                MTARBH_AutomaticAnswer = (select TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer
                                          from TemporaryMonitoringAnswerProductBrandRows
                                          where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
                                             and TemporaryMonitoringAnswerProductBrandRows.QuestionID = MonitoringAnsRowBrandHierarchy.MTDR_ID
                                             and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = MonitoringAnsRowBrandHierarchy.HIN_ID
                                       and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = MonitoringAnsRowBrandHierarchy.HIE_ID)
          where MonitoringAnsRowBrandHierarchy.MTA_ID = @mtaId";

        private const string InsertAnswerProductBrandRowsStatement =
            @"
         insert into MonitoringAnsRowBrandHierarchy(
            MTA_ID, 
            MTDR_ID, 
            HIE_ID, 
            HIN_ID, 
            MTARBH_Answer,
            MTARBH_AutomaticAnswer)
         select @mtaId,
                TemporaryMonitoringAnswerProductBrandRows.QuestionID,
                TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID,
                TemporaryMonitoringAnswerProductBrandRows.ProductBrandID,
                TemporaryMonitoringAnswerProductBrandRows.Answer,
                TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer
           from TemporaryMonitoringAnswerProductBrandRows
          where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
            and (TemporaryMonitoringAnswerProductBrandRows.AutomaticAnswer is not null or TemporaryMonitoringAnswerProductBrandRows.Answer is not null)
            and not exists (select 1
                              from MonitoringAnsRowBrandHierarchy
                             where MonitoringAnsRowBrandHierarchy.MTA_ID = @mtaId
                               and MonitoringAnsRowBrandHierarchy.MTDR_ID = TemporaryMonitoringAnswerProductBrandRows.QuestionID
                               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = MonitoringAnsRowBrandHierarchy.HIN_ID
                               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = MonitoringAnsRowBrandHierarchy.HIE_ID)";

        /// <summary>
        /// Copies all stored brand rows into the session without checking for existing rows.
        /// </summary>
        private const string
            InsertHistoricalMonitoringProductBrandsStatement = @"
          insert into TemporaryMonitoringAnswerProductBrandRows (
            GuID,
            QuestionID, 
            ProductBrandID,
            ProductBrandHierarchyID,
            Answer,
            AutomaticAnswer)
         select @guId,
                MonitoringAnsRowBrandHierarchy.MTDR_ID,
                MonitoringAnsRowBrandHierarchy.HIN_ID,
                MonitoringAnsRowBrandHierarchy.HIE_ID,
                MonitoringAnsRowBrandHierarchy.MTARBH_Answer,
                MonitoringAnsRowBrandHierarchy.MTARBH_AutomaticAnswer
           from MonitoringAnsRowBrandHierarchy
          where MonitoringAnsRowBrandHierarchy.MTA_ID = @monitoringAnswerId";

        /// <summary>
        /// Creates brand rows for every brand node of the brand hierarchy type, once per
        /// share-of-shelf, facings or linear-space question, skipping existing ones; the automatic
        /// answer follows AutomaticAnswerForHierarchiesStatement. It ends in a where clause so the
        /// conditions below can be appended.
        /// </summary>
        private const string InsertTemporaryAnswerBrandRowStatement = @"
         insert into TemporaryMonitoringAnswerProductBrandRows (
            GuID,
            QuestionID, 
            ProductBrandHierarchyID,
            ProductBrandID,
            AutomaticAnswer)
         select @guId,
                MonitoringDefRow.MTDR_ID,
                Brand.HIE_ID,
                Brand.HIN_ID,
                " + AutomaticAnswerForHierarchiesStatement + @"
           from HierarchyNode as Brand
                inner join Hierarchy as BrandHierarchy
                           on Brand.HIE_ID = BrandHierarchy.HIE_ID
                              and BrandHierarchy.HIE_IntType = @brandHierarchyType
               join MonitoringDefRow
                 on MonitoringDefRow.MTD_ID = @monitoringId
                and MonitoringDefRow.MTDR_AnsType in (@QShareOfShelf, @QFacings, @QLinearSpace)
               left outer join TemporaryMonitoringAnswerProductBrandRows as ExistsTemporaryMonitoringAnswerProductBrandRows
                 on ExistsTemporaryMonitoringAnswerProductBrandRows.GuID = @guId
                and ExistsTemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = Brand.HIE_ID
                and ExistsTemporaryMonitoringAnswerProductBrandRows.ProductBrandID = Brand.HIN_ID
                and ExistsTemporaryMonitoringAnswerProductBrandRows.QuestionID = MonitoringDefRow.MTDR_ID
         where ExistsTemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID is null ";

        /// <summary>
        /// Appended to keep only brands under which some available product falls.
        /// </summary>
        private const string
            InsertTemporaryAnswerBrandOnlyWithProductsInMonitoring = @"
               and exists (select 1
                            from TemporaryMonitoringAvailableProducts
                           where TemporaryMonitoringAvailableProducts.GuID = @guId
                             and TemporaryMonitoringAvailableProducts.BrandIdPath like Brand.HIN_IDPath || '%') ";

        /// <summary>
        /// Appended to keep only the product's date-valid brands and their ancestors that have no
        /// row yet for the question.
        /// </summary>
        private const string
            InsertTemporaryAnswerBrandRowOnlyProductConditionStatement = @"
         and Brand.HIN_ID in (select AncestorBrand.HIN_ID
                                  from Hierarchy
                                       join Prod2Hierarchy
                                         on Prod2Hierarchy.HIE_ID = Hierarchy.HIE_ID
                                        and Hierarchy.HIE_IntType = @brandHierarchyType
                                       join HierarchyNode as ProductBrand
                                         on Prod2Hierarchy.HIN_ID = ProductBrand.HIN_ID
                                         and Prod2Hierarchy.HIE_ID = ProductBrand.HIE_ID
                                       join HierarchyNode as AncestorBrand
                                         on ProductBrand.HIN_IDPath like AncestorBrand.HIN_IDPath || '%'
                                            and ProductBrand.HIE_ID = AncestorBrand.HIE_ID
                                       left outer join TemporaryMonitoringAnswerProductBrandRows as TmpMonitoringAnswerProductBrandRows
                                         on TmpMonitoringAnswerProductBrandRows.GuID = @guId
                                        and TmpMonitoringAnswerProductBrandRows.ProductBrandID = AncestorBrand.HIN_ID
                                        and TmpMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = AncestorBrand.HIE_ID
                                        and TmpMonitoringAnswerProductBrandRows.QuestionID = MonitoringDefRow.MTDR_ID
                                 where Prod2Hierarchy.PRD_ID = @productId
                                       and TmpMonitoringAnswerProductBrandRows.ProductBrandID is null
                                       and (date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDFROM is Null) 
                                       and (date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDTILL is Null))";

        /// <summary>
        /// Appended to limit brand rows to one brand id.
        /// </summary>
        private const string
            InsertTemporaryAnswerBrandRowOnlySpecificBrandConditionStatement =
                @"
         and Brand.HIN_ID = @productBrandId ";

        private const string
            InsertTemporaryAnswerBrandRowOnlyIfNotExistsConditionStatement = @"
         and not exists (select 1 
                         from TemporaryMonitoringAnswerProductBrandRows
                         where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
                               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = Brand.HIN_ID
                               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = Brand.HIE_ID
                               and TemporaryMonitoringAnswerProductBrandRows.QuestionID = @questionId)";

        /// <summary>
        /// Latest stored brand answer for the customer, matched on hierarchy and node of the outer
        /// Brand alias.
        /// </summary>
        private const string SelectLastAnswerBrandHierarchyStatement = @"
         select MonitoringLastAnswerBrandHierarchy.MLA_LastAnswer 
           from MonitoringLastAnswerBrandHierarchy
          where MonitoringLastAnswerBrandHierarchy.MTD_ID = MonitoringDefRow.MTD_ID
            and MonitoringLastAnswerBrandHierarchy.MTDR_ID = MonitoringDefRow.MTDR_ID
            " + AutomaticAnswerForHierarchiesFollowUserMacro + @"
            and MonitoringLastAnswerBrandHierarchy.CUS_ID = @cusId
            and MonitoringLastAnswerBrandHierarchy.HIE_ID = Brand.HIE_ID
            and MonitoringLastAnswerBrandHierarchy.HIN_ID = Brand.HIN_ID
       order by MonitoringLastAnswerBrandHierarchy.MLA_LastAnswerDate DESC
          limit 1";

        /// <summary>
        /// Replacement for AutomaticAnswerForHierarchiesFollowUserMacro that limits brand last
        /// answers to one user.
        /// </summary>
        private const string
            LastAnswerBrandHierarchyFollowUserConditionStatement = @"
         and MonitoringLastAnswerBrandHierarchy.USR_ID = @usrId";

        /// <summary>
        /// Removes stored classification rows without any value; run after
        /// UpdateAnswerProductClassificationRowsStatement.
        /// </summary>
        private const string DeleteAnswerProductClassificationRowsStatement
            =
                @"
         delete from MonitoringAnsRowProductClassification
          where MonitoringAnsRowProductClassification.MTA_ID = @mtaId
            and MonitoringAnsRowProductClassification.MTARPC_AutomaticAnswer is null 
            and MonitoringAnsRowProductClassification.MTARPC_Answer is null ";

        private const string UpdateAnswerProductClassificationRowsStatement =
            @"
         update MonitoringAnsRowProductClassification
            set MTARPC_Answer = (select TemporaryMonitoringAnswerProductClassificationRows.Answer
                                    from TemporaryMonitoringAnswerProductClassificationRows
                                    where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
                                       and TemporaryMonitoringAnswerProductClassificationRows.QuestionID = MonitoringAnsRowProductClassification.MTDR_ID
                                       and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = MonitoringAnsRowProductClassification.CL_ID
                                       and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = MonitoringAnsRowProductClassification.CL_Key),
                MTARPC_AutomaticAnswer = (select TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer
                                          from TemporaryMonitoringAnswerProductClassificationRows
                                          where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
                                             and TemporaryMonitoringAnswerProductClassificationRows.QuestionID = MonitoringAnsRowProductClassification.MTDR_ID
                                             and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = MonitoringAnsRowProductClassification.CL_ID
                                       and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = MonitoringAnsRowProductClassification.CL_Key)
          where MonitoringAnsRowProductClassification.MTA_ID = @mtaId";

        private const string
            InsertAnswerProductClassificationRowsStatement = @"
         insert into MonitoringAnsRowProductClassification(
            MTA_ID, 
            MTDR_ID, 
            CL_ID, 
            CL_Key, 
            MTARPC_Answer,
            MTARPC_AutomaticAnswer)
         select @mtaId,
                TemporaryMonitoringAnswerProductClassificationRows.QuestionID,
                TemporaryMonitoringAnswerProductClassificationRows.CodelistID,
                TemporaryMonitoringAnswerProductClassificationRows.CodelistKey,
                TemporaryMonitoringAnswerProductClassificationRows.Answer,
                TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer
           from TemporaryMonitoringAnswerProductClassificationRows
          where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
            and (TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer is not null or TemporaryMonitoringAnswerProductClassificationRows.Answer is not null)
            and not exists (select 1
                              from MonitoringAnsRowProductClassification
                             where MonitoringAnsRowProductClassification.MTA_ID = @mtaId
                               and MonitoringAnsRowProductClassification.MTDR_ID = TemporaryMonitoringAnswerProductClassificationRows.QuestionID
                               and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = MonitoringAnsRowProductClassification.CL_ID
                               and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = MonitoringAnsRowProductClassification.CL_Key)";

        /// <summary>
        /// Copies all stored classification rows into the session without checking for existing
        /// rows.
        /// </summary>
        private const string
            InsertHistoricalMonitoringProductClassificationStatement = @"
         insert into TemporaryMonitoringAnswerProductClassificationRows (
            GuID,
            QuestionID, 
            CodelistID,
            CodelistKey,
            Answer,
            AutomaticAnswer)
         select @guId,
                MonitoringAnsRowProductClassification.MTDR_ID,
                MonitoringAnsRowProductClassification.CL_ID,
                MonitoringAnsRowProductClassification.CL_Key,
                MonitoringAnsRowProductClassification.MTARPC_Answer,
                MonitoringAnsRowProductClassification.MTARPC_AutomaticAnswer
           from MonitoringAnsRowProductClassification
          where MonitoringAnsRowProductClassification.MTA_ID = @monitoringAnswerId";

        private const string InsertTemporaryAnswerClassificationRowStatement =
            @"
         insert into TemporaryMonitoringAnswerProductClassificationRows (
            GuID,
            QuestionID, 
            CodelistID,
            CodelistKey,
            AutomaticAnswer)
         select @guId,
                MonitoringDefRow.MTDR_ID,
                Codelist.CL_ID,
                Codelist.CL_Key,
                " + AutomaticAnswerForHierarchiesStatement + @"
           from Codelist
               join MonitoringDefRow
                 on MonitoringDefRow.MTD_ID = @monitoringId
                and Codelist.CL_ID = @codelistId
                and MonitoringDefRow.MTDR_AnsType in (@QShareOfShelf, @QFacings, @QLinearSpace)
               left outer join TemporaryMonitoringAnswerProductClassificationRows as ExistsTemporaryMonitoringAnswerProductClassificationRows
                 on ExistsTemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
                and ExistsTemporaryMonitoringAnswerProductClassificationRows.QuestionID = MonitoringDefRow.MTDR_ID
                and ExistsTemporaryMonitoringAnswerProductClassificationRows.CodelistID = Codelist.CL_ID
                and ExistsTemporaryMonitoringAnswerProductClassificationRows.CodelistKey = Codelist.CL_Key
         where ExistsTemporaryMonitoringAnswerProductClassificationRows.CodelistKey is null ";

        /// <summary>
        /// Appended to insert only when the session has at least one available product; it does not
        /// check which codelist items those products use.
        /// </summary>
        private const string
            InsertTemporaryAnswerClassificationOnlyWithProductsInMonitoring =
                @"
               and exists (select 1
                            from TemporaryMonitoringAvailableProducts
                           where TemporaryMonitoringAvailableProducts.GuID = @guId) ";

        private const string
            InsertTemporaryAnswerClassificationRowOnlyIfNotExistsConditionStatement =
                @"
         and not exists (select 1 
                         from TemporaryMonitoringAnswerProductClassificationRows
                         where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
                               and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = Codelist.CL_ID
                               and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = Codelist.CL_Key
                               and TemporaryMonitoringAnswerProductClassificationRows.QuestionID = @questionId)";

        private const string
            InsertTemporaryAnswerClassificationRowOnlySpecificClassificationConditionStatement =
                @"
        and Codelist.CL_ID = @codelistId ";

        /// <summary>
        /// Appended to keep only the item whose key equals the product's codelist column, put in
        /// place of %PRODUCT_CODELIST_FIELD%, and that has no row yet.
        /// </summary>
        private const string
            InsertTemporaryAnswerClassificationRowOnlyProductConditionStatement = @"
        and exists (select 1
                  from Product
                  left outer join TemporaryMonitoringAnswerProductClassificationRows as TmpMonitoringAnswerProductClassificationRows 
                               on TmpMonitoringAnswerProductClassificationRows.GuID = @guId
                              and TmpMonitoringAnswerProductClassificationRows.CodelistId = Codelist.CL_ID
                              and TmpMonitoringAnswerProductClassificationRows.CodelistKey = Codelist.CL_Key
                              and TmpMonitoringAnswerProductClassificationRows.QuestionID = MonitoringDefRow.MTDR_ID
                 where Product.PRD_ID = @productId
                   and %PRODUCT_CODELIST_FIELD% = Codelist.CL_Key
                   and TmpMonitoringAnswerProductClassificationRows.CodelistID is null)";

        /// <summary>
        /// Latest stored classification answer for the customer, matched on codelist id and key of
        /// the outer Codelist alias.
        /// </summary>
        private const string SelectLastAnswerProductClassificationStatement =
            @"
         select MonitoringLastAnswerProductClassification.MLA_LastAnswer 
           from MonitoringLastAnswerProductClassification
          where MonitoringLastAnswerProductClassification.MTD_ID = MonitoringDefRow.MTD_ID
            and MonitoringLastAnswerProductClassification.MTDR_ID = MonitoringDefRow.MTDR_ID
            " + AutomaticAnswerForHierarchiesFollowUserMacro + @"
            and MonitoringLastAnswerProductClassification.CUS_ID = @cusId
            and MonitoringLastAnswerProductClassification.CL_ID = Codelist.CL_ID
            and MonitoringLastAnswerProductClassification.CL_Key = Codelist.CL_Key
       order by MonitoringLastAnswerProductClassification.MLA_LastAnswerDate DESC
          limit 1";

        /// <summary>
        /// Replacement for AutomaticAnswerForHierarchiesFollowUserMacro that limits classification
        /// last answers to one user.
        /// </summary>
        private const string
            LastAnswerProductClassificationFollowUserConditionStatement = @"
         and MonitoringLastAnswerProductClassification.USR_ID = @usrId";

        private const string InitMonitoringTargetsStatement = @"
         insert into TemporaryMonitoringTargets (
            GuID,
            MonitoringTargetId,
            Type,
            Description)
         select
            @guId,      
            MonitoringTarget.MT_ID,
            MonitoringTarget.MT_IntType,
            MonitoringTarget.MT_Description
         from MonitoringTarget
        where MonitoringTarget.MTD_ID = @monitoringId
          and (   (date(MonitoringTarget.MT_ValidTill) >= date(@currentDateTime))
               or 
                  (MonitoringTarget.MT_ValidTill is NULL))
          and (   (date(MonitoringTarget.MT_ValidFrom) <= date(@currentDateTime))
               or 
                  (MonitoringTarget.MT_ValidFrom is NULL))
          and (   (MonitoringTarget.GRP_IDCus in (select CusGroup.GRP_ID 
                                                    from CusGroup
                                                    join GroupDefinition 
                                                      on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                   where CusGroup.CUS_ID = @customerId
                                                     and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                     and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime))
                  ) 
               or (MonitoringTarget.MT_CustomerHQ in (select CustomerHie.CUS_ID 
                                                        from Customer as CustomerHie 
                                                              join CustomerST as CustomerHieST  
                                                                on CustomerHieST.CUS_ID = CustomerHie.CUS_ID
                                                               and CustomerHieST.ST_ID = @salesTeamId
                                                       where (select SFCustomerST.CST_IDPath 
                                                                from CustomerST as SFCustomerST 
                                                               where SFCustomerST.CUS_ID = @customerId
                                                                 and SFCustomerST.ST_ID = CustomerHieST.ST_ID) like (CustomerHieST.CST_IDPath || '%') 
                                                      )
                   )
                or (exists (select 1 
                              from MonitoringTargetCustomer
                             where MonitoringTargetCustomer.MT_ID = MonitoringTarget.MT_ID
                               and MonitoringTargetCustomer.CUS_ID = @customerId)
                   )
                or (    (MonitoringTarget.GRP_IDCus is null)
                    and (MonitoringTarget.MT_CustomerHQ is null)
                    and (not exists (select 1 
                                       from MonitoringTargetCustomer
                                      where MonitoringTargetCustomer.MT_ID = MonitoringTarget.MT_ID))
                   )
              )";

        /// <summary>
        /// Re-reads description and value of the highest facings target per product for all facings
        /// rows of the session; products without a target value get nulls.
        /// </summary>
        private const string
            UpdateTemporaryAnswerRowTargetsEditableMonitoringStatement =
                @"
         update TemporaryMonitoringAnswerRows 
            set TargetDescription = (select TemporaryMonitoringTargets.Description
                                       from TemporaryMonitoringTargets
                                            join MonitoringTargetValuePRD
                                               on MonitoringTargetValuePRD.MT_ID = TemporaryMonitoringTargets.MonitoringTargetId
                                              and MonitoringTargetValuePRD.PRD_ID = ProductID
                                      where TemporaryMonitoringTargets.GuID = @guId
                                        and TemporaryMonitoringTargets.Type = @MtFacings
                                       order by MonitoringTargetValuePRD.MTTVPRD_TargetValue desc limit 1
                                      ),
                TargetValue = (select MonitoringTargetValuePRD.MTTVPRD_TargetValue
                                 from TemporaryMonitoringTargets
                                      join MonitoringTargetValuePRD
                                        on MonitoringTargetValuePRD.MT_ID = TemporaryMonitoringTargets.MonitoringTargetId
                                       and MonitoringTargetValuePRD.PRD_ID = ProductID
                                where TemporaryMonitoringTargets.GuID = @guId
                                  and TemporaryMonitoringTargets.Type = @MtFacings
                                order by MonitoringTargetValuePRD.MTTVPRD_TargetValue desc limit 1
                              )
          where GuID = @guId
            and QuestionID in (select MonitoringDefRow.MTDR_ID
                                 from MonitoringDefRow
                                where MonitoringDefRow.MTD_ID = @monitoringId
                                  and MonitoringDefRow.MTDR_AnsType = @QFacings)";

        /// <summary>
        /// Appended to the target refresh to limit it to one product.
        /// </summary>
        private const string
            UpdateTemporaryAnswerRowTargetsEditableMonitoringOnlyProductStatement
                =
                    @"
         and ProductId = @productId";

        /// <summary>
        /// Replacement for InsertCategoryConditionMacro that keeps categories under which some
        /// available product falls.
        /// </summary>
        private const string
            InsertOnlyCategoryWithProductInMonitoring = @"
                and exists (select 1
                              from TemporaryMonitoringAvailableProducts
                             where TemporaryMonitoringAvailableProducts.GuID = @guId
                               and TemporaryMonitoringAvailableProducts.CategoryIdPath like ProdCat.PRC_IDPath || '%')";

        /// <summary>
        /// Replacement for InsertCategoryConditionMacro that keeps one category.
        /// </summary>
        private const string InsertSpecificCategoryOnly = @"
         and ProdCat.PRC_ID = @categoryId";

        /// <summary>
        /// Creates category rows for hierarchy-level questions with automatic answer and target.
        /// The target is chosen per question type: share of shelf and distribution take the highest
        /// category target value, out of stock the lowest, since the value is negated before
        /// sorting descending. For facings and linear-space questions the case yields null, so no
        /// target is found and both target columns stay null.
        /// </summary>
        private const string InsertTemporaryAnswerCategoryRowStatement = @"
         insert into TemporaryMonitoringAnswerProductCategoryRows (
            GuID,
            QuestionID, 
            ProductCategoryID,
            AutomaticAnswer,
            UserActionID,
            TargetDescription,
            TargetValue)
         select @guId,
                MonitoringDefRow.MTDR_ID,
                ProdCat.PRC_ID,
                " + AutomaticAnswerForHierarchiesStatement + @",
                null,
                MonitoringTarget.MT_Description,
                MonitoringTargetValuePRC.MTTVPRC_TargetValue
           from ProdCat as AllProdCat
               join ProdCat
                 on ProdCat.PRC_ID = AllProdCat.PRC_ID
               " + InsertCategoryConditionMacro + @"
               join MonitoringDefRow
                 on MonitoringDefRow.MTD_ID = @monitoringId
                and MonitoringDefRow.MTDR_AnsType in (@QShareOfShelf, @QDistribution, @QOutOfStock, @QFacings, @QLinearSpace)
               left outer join MonitoringTarget
                 on MonitoringTarget.MT_ID = (select TemporaryMonitoringTargets.MonitoringTargetId
                                                from TemporaryMonitoringTargets
                                                     join MonitoringDefRow as TmpMonitoringDefRow 
                                                       on TmpMonitoringDefRow.MTD_ID = MonitoringDefRow.MTD_ID
                                                      and TmpMonitoringDefRow.MTDR_ID = MonitoringDefRow.MTDR_ID
                                                     join MonitoringTargetValuePRC as TmpMonitoringTargetValuePRC 
                                                       on TmpMonitoringTargetValuePRC.MT_ID = TemporaryMonitoringTargets.MonitoringTargetId
                                                      and TmpMonitoringTargetValuePRC.PRC_ID = ProdCat.PRC_ID
                                               where TemporaryMonitoringTargets.GuID = @guId
                                                 and TemporaryMonitoringTargets.Type = 
                                                     case TmpMonitoringDefRow.MTDR_AnsType
                                                       when @QShareOfShelf then @MtShareOfShelf 
                                                       when @QDistribution then @MtDistribution 
                                                       when @QOutOfStock then @MtOutOfStock 
                                                     end
                                                order by case TmpMonitoringDefRow.MTDR_AnsType
                                                           when @QShareOfShelf then TmpMonitoringTargetValuePRC.MTTVPRC_TargetValue 
                                                           when @QDistribution then TmpMonitoringTargetValuePRC.MTTVPRC_TargetValue 
                                                           when @QOutOfStock then ((-1) * TmpMonitoringTargetValuePRC.MTTVPRC_TargetValue) 
                                                         end desc limit 1
                                             )
               left outer join MonitoringTargetValuePRC
                 on MonitoringTargetValuePRC.MT_ID = MonitoringTarget.MT_ID
                and MonitoringTargetValuePRC.PRC_ID = ProdCat.PRC_ID
         where 1 = 1";

        /// <summary>
        /// Appended to keep only the product's category and ancestors that have no row yet for the
        /// question.
        /// </summary>
        private const string
            InsertTemporaryAnswerCategoryRowOnlyProductConditionStatement = @"
         and ProdCat.PRC_ID in (select MonitoringProdCat.PRC_ID
                                  from Product
                                       join ProdCat as ProdCatMonitoringAnsRowProdCat
                                         on ProdCatMonitoringAnsRowProdCat.PRC_ID = Product.PRC_ID
                                       join ProdCat as MonitoringProdCat
                                         on ProdCatMonitoringAnsRowProdCat.PRC_IDPath like MonitoringProdCat.PRC_IDPath || '%'
                                       left outer join TemporaryMonitoringAnswerProductCategoryRows as TmpMonitoringAnswerProductCategoryRows
                                         on TmpMonitoringAnswerProductCategoryRows.GuID = @guId
                                        and TmpMonitoringAnswerProductCategoryRows.ProductCategoryID = MonitoringProdCat.PRC_ID
                                        and TmpMonitoringAnswerProductCategoryRows.QuestionID = MonitoringDefRow.MTDR_ID
                                 where Product.PRD_ID = @productId
                                   and TmpMonitoringAnswerProductCategoryRows.ProductCategoryID is null)";

        /// <summary>
        /// Appended to skip categories that already have a row for the question.
        /// </summary>
        private const string
            InsertTemporaryAnswerCategoryRowOnlyCategoryIfNotExistsConditionStatement =
                @"
         and not exists (select 1
                         from TemporaryMonitoringAnswerProductCategoryRows as TmpMonitoringAnswerProductCategoryRows
                         where TmpMonitoringAnswerProductCategoryRows.GuID = @guId
                               and TmpMonitoringAnswerProductCategoryRows.ProductCategoryID = ProdCat.PRC_ID
                               and TmpMonitoringAnswerProductCategoryRows.QuestionID = MonitoringDefRow.MTDR_ID)";

        /// <summary>
        /// Reads target and both answers of one product row, so one query gives everything needed
        /// to compare answer with target.
        /// </summary>
        private const string
            SelectTemporaryAnswerRowTargetStatemnt = @"
         select TemporaryMonitoringAnswerRows.TargetDescription as Description,
                TemporaryMonitoringAnswerRows.TargetValue as TargetValue,
                TemporaryMonitoringAnswerRows.Answer as Answer,
                TemporaryMonitoringAnswerRows.AutomaticAnswer as AutomaticAnswer 
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerRows.ProductID = @productId";

        /// <summary>
        /// Category version of SelectTemporaryAnswerRowTargetStatemnt.
        /// </summary>
        private const string SelectTemporaryAnswerCategoryRowTargetStatemnt =
            @"
         select TemporaryMonitoringAnswerProductCategoryRows.TargetDescription as Description,
                TemporaryMonitoringAnswerProductCategoryRows.TargetValue as TargetValue,
                TemporaryMonitoringAnswerProductCategoryRows.Answer as Answer,
                TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer as AutomaticAnswer 
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId
            and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = @categoryId";

        /// <summary>
        /// Clears the session's targets.
        /// </summary>
        private const string
            DeleteTemporaryMonitoringTargetsStatement = @"
         delete from TemporaryMonitoringTargets
         where TemporaryMonitoringTargets.GuID = @guId ";

        /// <summary>
        /// Parent answer expression for InitAnswersTmpMonitoringStatement; it needs the joins of
        /// InitAnswersTmpMonitoringRowAdditionalJoinForConditionalQuestionStatement.
        /// </summary>
        private const string
            InitAnswersTmpMonitoringStatementParentAnswerValueSnippet = @"(coalesce(SuperTemporaryMonitoringAnswerRows.Answer, SuperTemporaryMonitoringAnswerRows.AutomaticAnswer))";

        private const string InsertMonitoringExtendedProductListStatement
            =
                @"
         insert into MonitoringExtendedProductList (
            MTD_ID,
            CUS_ID,
            PRD_ID,
            MTA_ID)
         select distinct @mtdId,
                @customer,
                TemporaryMonitoringAnswerRows.ProductID,
                @answerId
           from TemporaryMonitoringAnswerRows
                join TemporaryMonitoringAvailableProducts
                  on TemporaryMonitoringAvailableProducts.GuID = TemporaryMonitoringAnswerRows.GuID
                 and TemporaryMonitoringAvailableProducts.ProductID = TemporaryMonitoringAnswerRows.ProductID
                 and TemporaryMonitoringAvailableProducts.InProductList = 0
                left outer join MonitoringExtendedProductList as ExistsMonitoringExtendedProductList
                  on ExistsMonitoringExtendedProductList.MTD_ID = @mtdId
                 and ExistsMonitoringExtendedProductList.CUS_ID = @customer
                 and ExistsMonitoringExtendedProductList.PRD_ID = TemporaryMonitoringAnswerRows.ProductID
          where TemporaryMonitoringAnswerRows.GuID = @guId
            and ExistsMonitoringExtendedProductList.PRD_ID is null";

        /// <summary>
        /// Removes extended products of the definition and customer that are no longer available in
        /// the session or where any answer equals its question's stop answer. Numeric types compare
        /// as numbers, so a stop answer 5 matches 5.0; other types compare as text.
        /// </summary>
        private const string
            DeleteMonitoringExtendedProductListStatement = @"
         delete 
           from MonitoringExtendedProductList
          where MonitoringExtendedProductList.MTD_ID = @mtdId
            and MonitoringExtendedProductList.CUS_ID = @customer
            and (   (not exists (select 1
                                   from TemporaryMonitoringAvailableProducts
                                  where TemporaryMonitoringAvailableProducts.GuID = @guId
                                    and TemporaryMonitoringAvailableProducts.ProductID = MonitoringExtendedProductList.PRD_ID))
                 or (exists (select 1
                               from TemporaryMonitoringAnswerRows                              
                                    join MonitoringDefRow
                                      on MonitoringDefRow.MTD_ID = @mtdId
                                     and MonitoringDefRow.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                                     and case (MonitoringDefRow.MTDR_AnsType)
                                           when @QDecimal then cast(MonitoringDefRow.MTDR_StopAnswer as numeric) = cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) 
                                           when @QInteger then cast(MonitoringDefRow.MTDR_StopAnswer as numeric) = cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) 
                                           when @QFacings then cast(MonitoringDefRow.MTDR_StopAnswer as numeric) = cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) 
                                           when @QLinearSpace then cast(MonitoringDefRow.MTDR_StopAnswer as numeric) = cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) 
                                           else MonitoringDefRow.MTDR_StopAnswer = coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer)
                                         end 
                             where TemporaryMonitoringAnswerRows.GuID = @guId
                               and TemporaryMonitoringAnswerRows.ProductID = MonitoringExtendedProductList.PRD_ID))
                )";

        /// <summary>
        /// Records as restricted every product where some answer equals its question's stop answer,
        /// using the same numeric or text comparison, unless already recorded for the definition
        /// and customer.
        /// </summary>
        private const string InsertMonitoringRestrictedProductStatement = @"
         insert into MonitoringRestrictedProduct (
            MTD_ID,
            CUS_ID,
            PRD_ID,
            MTA_ID)
         select distinct @mtdId,
                @customer,
                TemporaryMonitoringAnswerRows.ProductID,
                @answerId
           from TemporaryMonitoringAnswerRows
                join MonitoringDefRow
                  on MonitoringDefRow.MTD_ID = @mtdId
                 and MonitoringDefRow.MTDR_ID = TemporaryMonitoringAnswerRows.QuestionID
                 and case (MonitoringDefRow.MTDR_AnsType)
                       when @QDecimal then cast(MonitoringDefRow.MTDR_StopAnswer as numeric) = cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) 
                       when @QInteger then cast(MonitoringDefRow.MTDR_StopAnswer as numeric) = cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) 
                       when @QFacings then cast(MonitoringDefRow.MTDR_StopAnswer as numeric) = cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) 
                       when @QLinearSpace then cast(MonitoringDefRow.MTDR_StopAnswer as numeric) = cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) 
                       else MonitoringDefRow.MTDR_StopAnswer = coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer)
                     end 
                left outer join MonitoringRestrictedProduct as ExistsMonitoringRestrictedProduct
                  on ExistsMonitoringRestrictedProduct.MTD_ID = MonitoringDefRow.MTD_ID
                 and ExistsMonitoringRestrictedProduct.CUS_ID = @customer
                 and ExistsMonitoringRestrictedProduct.PRD_ID = TemporaryMonitoringAnswerRows.ProductID
          where TemporaryMonitoringAnswerRows.GuID = @guId
            and ExistsMonitoringRestrictedProduct.PRD_ID is null";

        private const string
            DeleteMonitoringRestrictedProductStatement = @"
         delete from MonitoringRestrictedProduct
          where MonitoringRestrictedProduct.MTD_ID = @mtdId
            and MonitoringRestrictedProduct.CUS_ID = @customer
            and MonitoringRestrictedProduct.MTA_ID = @answerId
            and exists (select 1
                          from TemporaryMonitoringAvailableProducts
                               join MonitoringDefRow
                                 on MonitoringDefRow.MTD_ID = @mtdId
                                and MonitoringDefRow.MTDR_StopAnswer is not null
                               left outer join TemporaryMonitoringAnswerRows
                                 on TemporaryMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
                                and TemporaryMonitoringAnswerRows.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                                and TemporaryMonitoringAnswerRows.QuestionID = MonitoringDefRow.MTDR_ID
                                and case (MonitoringDefRow.MTDR_AnsType)
                                      when @QDecimal then cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) = cast(MonitoringDefRow.MTDR_StopAnswer as numeric) 
                                      when @QInteger then cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) = cast(MonitoringDefRow.MTDR_StopAnswer as numeric) 
                                      when @QFacings then cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) = cast(MonitoringDefRow.MTDR_StopAnswer as numeric) 
                                      when @QLinearSpace then cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as numeric) = cast(MonitoringDefRow.MTDR_StopAnswer as numeric) 
                                      else coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) = MonitoringDefRow.MTDR_StopAnswer 
                                    end 
                         where TemporaryMonitoringAvailableProducts.GuID = @guId
                           and TemporaryMonitoringAvailableProducts.ProductID = MonitoringRestrictedProduct.PRD_ID
                           and TemporaryMonitoringAvailableProducts.InitializedProduct = 1
                         group by TemporaryMonitoringAvailableProducts.ProductID
                        having count(TemporaryMonitoringAnswerRows.ProductID) = 0
                        )";

        /// <summary>
        /// Returns the ids of facings questions in the monitoring; more than one row is possible.
        /// </summary>
        private const string GetFacingsQuestionIdStatement = @"
         select MonitoringDefRow.MTDR_ID
         from MonitoringDefRow
         where MonitoringDefRow.MTD_ID = @monitoringId
               and MonitoringDefRow.MTDR_AnsType = @facingsDataType
    ";

        /// <summary>
        /// Reads whether an action is marked for a product; ActionID holds the question id.
        /// </summary>
        private const string TmpMonitoringActionStatement = @"
         select TemporaryMonitoringActions.Marked
           from TemporaryMonitoringActions
          where TemporaryMonitoringActions.GuID = @guId  
            and TemporaryMonitoringActions.ActionID = @questionId
            and TemporaryMonitoringActions.ProductID = @productId";

        /// <summary>
        /// Inserts an action mark; use TmpUpdateMonitoringActionStatement when a row already
        /// exists.
        /// </summary>
        private const string TmpInsertMonitoringActionStatement = @"
         insert into TemporaryMonitoringActions(
            GuID, 
            ActionID, 
            ProductID, 
            Marked)
         values(@guId,
                @questionId,
                @productId,
                @mark)";

        /// <summary>
        /// Changes the mark of an existing action row.
        /// </summary>
        private const string TmpUpdateMonitoringActionStatement = @"
         update TemporaryMonitoringActions
            set Marked = @mark
          where TemporaryMonitoringActions.GuID = @guId  
            and TemporaryMonitoringActions.ActionID = @questionId
            and TemporaryMonitoringActions.ProductID = @productId";

        /// <summary>
        /// Clears all action rows of a session.
        /// </summary>
        private const string TmpDeleteMonitoringActionStatement = @"
         delete from TemporaryMonitoringActions
          where TemporaryMonitoringActions.GuID = @guId";

        /// <summary>
        /// Clears one product's action rows.
        /// </summary>
        private const string TmpDeleteMonitoringProductActionStatement = @"
         delete from TemporaryMonitoringActions
          where TemporaryMonitoringActions.GuID = @guId
            and TemporaryMonitoringActions.ProductID = @productId";

        /// <summary>
        /// Loads the stored checked rows of an answer into the session's actions.
        /// </summary>
        private const string TmpInitMonitoringActionStatement = @"
         insert into TemporaryMonitoringActions(
            GuID, 
            ActionID, 
            ProductID, 
            Marked)
          select 
            @guId,
            MonitoringAnsCheckedRow.MTDR_ID,
            MonitoringAnsCheckedRow.PRD_ID,
            MonitoringAnsCheckedRow.MACR_Answer
           from MonitoringAnsCheckedRow
          where MonitoringAnsCheckedRow.MTA_ID = @monitoringAnswerId";

        /// <summary>
        /// Deletes all stored checked rows of the answer; InsertTemporaryMonitoringAnsRowStatement
        /// then writes the current ones, so the pair replaces the whole set.
        /// </summary>
        private const string DeleteTemporaryMonitoringAnsRowStatement = @"
         delete from MonitoringAnsCheckedRow
          where MonitoringAnsCheckedRow.MTA_ID = @mtaId";

        /// <summary>
        /// Stores only marked actions (Marked = 1); unmarked ones are dropped by the delete before
        /// it.
        /// </summary>
        private const string InsertTemporaryMonitoringAnsRowStatement = @"
         insert into MonitoringAnsCheckedRow(
            MTA_ID, 
            MTDR_ID, 
            PRD_ID, 
            MACR_Answer)
          select 
            @mtaId,
            TemporaryMonitoringActions.ActionID,
            TemporaryMonitoringActions.ProductID,
            TemporaryMonitoringActions.Marked
           from TemporaryMonitoringActions
          where TemporaryMonitoringActions.GuID = @guId
            and TemporaryMonitoringActions.Marked = 1";

        /// <summary>
        /// Rounds the calculated value to the decimal places, then caps numbers whose integer part
        /// has more digits than digits minus decimals. Example: 5 digits with 2 decimals turn
        /// 1234.567 into 1234.57, whose 4 integer digits exceed 3, so it becomes 999.99, or -999.99
        /// when negative. The literal gives at most ten nines per part, and a value without '.' is
        /// not capped.
        /// </summary>
        private const string
            SelectAutomaticAnswerForCalculatedQuestionStatement = @"(
               select case 
                        when substr(automaticAnswer, 1, 1) = '-' and length(substr(automaticAnswer, 2, instr(automaticAnswer, '.') - 2)) > (" +
                                                              NumberOfDigitsMacro + " - " +
                                                              NumberOfDecimalPlacesMacro +
                                                              @") 
                          then '-' || cast(substr('9999999999', 1 , (" +
                                                              NumberOfDigitsMacro + " - " +
                                                              NumberOfDecimalPlacesMacro +
                                                              @")) || '.' || substr('9999999999', 1 , " +
                                                              NumberOfDecimalPlacesMacro +
                                                              @") as float)  
                        when substr(automaticAnswer, 1, 1) <> '-' and length(substr(automaticAnswer, 1, instr(automaticAnswer, '.') - 1)) > (" +
                                                              NumberOfDigitsMacro + " - " +
                                                              NumberOfDecimalPlacesMacro +
                                                              @") 
                          then cast(substr('9999999999', 1 , (" +
                                                              NumberOfDigitsMacro + " - " +
                                                              NumberOfDecimalPlacesMacro +
                                                              @")) || '.' || substr('9999999999', 1 , " +
                                                              NumberOfDecimalPlacesMacro +
                                                              @") as float) 
                        else automaticAnswer 
                      end
               from(select round(cast(" +
                                                              AutomaticAnswerInitStatementMacro + @" as float), " +
                                                              NumberOfDecimalPlacesMacro +
                                                              @") as automaticAnswer)
            )";

        /// <summary>
        /// Wraps the automatic answer expression in a select whose where is always false, so
        /// running it returns no rows and only checks that the expression parses and refers to
        /// valid columns.
        /// </summary>
        private const string
            AutomaticAnswerStatementValidationStatement =
                @"select(" + AutomaticAnswerInitStatementMacro +
                @") from TemporaryMonitoringAvailableProducts where 1 = 2";

        private const string AutomaticAnswerForHierarchiesStatement = @"
         case 
            when MonitoringDefRow.MTDR_AnsType in (@QLinearSpace, @QFacings) and MonitoringDefRow.MTDR_InitType2 = @LastAnswerHierarchyInitType
            then (" + AutomaticAnswerForHierarchiesMacro +
                                                                      @") 
            else null
          end";
    }
}

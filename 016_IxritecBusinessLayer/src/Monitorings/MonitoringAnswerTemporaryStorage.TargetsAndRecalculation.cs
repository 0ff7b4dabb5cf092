/*
 * Builds and maintains a temporary answer workspace in the database for one monitoring session,
 * scoping every statement by the Guid passed in. The two insert methods fill brand-hierarchy and
 * product-classification answer rows for a monitoring, user and customer, either for every product
 * in the monitoring or narrowed to one product. The Get…Target methods read one temporary row for
 * a question and a product or category, and turn its target value and answer into a target object;
 * they return an exception variant when the answer misses the target. The Update methods first
 * recompute category-level automatic answers as percentages of product answers, then clear user
 * actions on category and product rows that no longer miss their target. Because the user-action
 * updates read AutomaticAnswer, the answer recalculation has to run before them for a change to
 * take effect.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
   internal partial class MonitoringAnswerTemporaryStorage
   {
      /// <summary>
      /// Vstawia do TemporaryMonitoringAnswerBrandRows wszystkie wiersze (hierarchia marek) na które użytkownik może sprawdzać.
      /// W statemmencie znajdują się znaczniki ({%MACRO_TAGS%}), które są zastapiane przez odpowiednie wyrażenia SQL zgodnie z ustawionymi parametrami konfiguracji.
      /// </summary>
      internal void InsertTemporaryAnswerBrandRows(Guid guId, int monitoringId, int userId, int customerId, int? productId, Flags answerFlags)
      {
         // When the last-answer follow setting is User, the last-answer lookup is limited by the user
         // condition; any other value removes the macro so the lookup ignores which user answered.
         string selectLatAnsweStatementLocal = SelectLastAnswerBrandHierarchyStatement.Replace(AutomaticAnswerForHierarchiesFollowUserMacro,
            (int)Configuration.LastAnswerFollow == (int)LastAnswerFollow.User ? LastAnswerBrandHierarchyFollowUserConditionStatement : string.Empty);

         // With no product, the base insert is only narrowed to brands that have products in the
         // monitoring. With a product, the appended SQL also keeps only brand nodes that lie on
         // the path above that product's brand and that have no product-brand row yet.
         if (productId == null)
         {
            // The base statement's last-answer macro is replaced by the select built above, and
            // the class-level filter is then appended. That filter must extend the base
            // statement's WHERE clause, because it is joined to it by plain string concatenation.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryAnswerBrandRowStatement.Replace(AutomaticAnswerForHierarchiesMacro, selectLatAnsweStatementLocal) +
                                                             InsertTemporaryAnswerBrandOnlyWithProductsInMonitoring,
                                                             true,
                                                             new DbIntParameter("@monitoringId", monitoringId),
                                                             new DbIntParameter("@brandHierarchyType", BrandHierarchyTypeValue),
                                                             new DbGuidParameter("@guId", guId),
                                                             new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                             new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                                                             new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                                                             new DbIntParameter("@cusId", customerId),
                                                             new DbIntParameter("@usrId", userId),
                                                             new DbIntParameter("@LastAnswerHierarchyInitType", LastAnswerHierarchyInitializationType));
         }
         else
         {
            // The appended text starts with "and" and refers to the Brand and MonitoringDefRow
            // aliases, so it continues the WHERE clause of the base insert. The exists clause
            // keeps a brand node only if some available product in this session has a brand path
            // starting with the node's path. The in clause collects every ancestor of the
            // product's brand, including the brand itself. A left join with "is null" then drops
            // ancestors that already have a TemporaryMonitoringAnswerProductBrandRows row for the
            // same question. Brand links count only if they are valid on the current date, and a
            // NULL bound means that side is open.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryAnswerBrandRowStatement.Replace(AutomaticAnswerForHierarchiesMacro, selectLatAnsweStatementLocal) +
                                                  @"
               and exists (select 1
                            from TemporaryMonitoringAvailableProducts
                           where TemporaryMonitoringAvailableProducts.GuID = @guId
                             and TemporaryMonitoringAvailableProducts.BrandIdPath like Brand.HIN_IDPath || '%') 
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
                                       and (date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTimeBrand) or Prod2Hierarchy.P2H_VALIDTILL is Null))",
                                                                  true,
                                                                  new DbIntParameter("@monitoringId", monitoringId),
                                                                  new DbIntParameter("@productId", productId),
                                                                  new DbIntParameter("@brandHierarchyType", BrandHierarchyTypeValue),
                                                                  new DbGuidParameter("@guId",
                                                                  guId),
                                                                  new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                  new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                                                                  new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                                                                  new DbDateParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get()),
                                                                  new DbIntParameter("@cusId", customerId),
                                                                  new DbIntParameter("@usrId", userId),
            new DbIntParameter("@LastAnswerHierarchyInitType", LastAnswerHierarchyInitializationType));
         }
      }

      /// <summary>
      /// Vstawia do TemporaryMonitoringAnswerClassificationRows wszystkie wiersze (kodowanie produktowe) na które użytkownik może sprawdzać.
      /// W statemmencie znajdują się znaczniki ({%MACRO_TAGS%}), które są zastapiane przez odpowiednie wyrażenia SQL zgodnie z ustawionymi parametrami konfiguracji.
      /// </summary>
      internal void InsertTemporaryAnswerClassificationRows(Guid guId, int monitoringId, int userId, int customerId, int? productId, Flags answerFlags)
      {
         // Classification rows are built only when the monitoring's default hierarchy type is a
         // codelist; for any other type this method inserts nothing.
         if (_monitoringDefaultHierarchyType.IsCodelist())
         {
            // When the last-answer follow setting is User, the last-answer lookup is limited by
            // the user condition. For any other setting the macro is removed, so the lookup no
            // longer depends on which user answered.
            string selectLatAnsweStatementLocal = SelectLastAnswerProductClassificationStatement.Replace(AutomaticAnswerForHierarchiesFollowUserMacro,
               (int)Configuration.LastAnswerFollow == (int)LastAnswerFollow.User ? LastAnswerProductClassificationFollowUserConditionStatement : string.Empty);
            // The codelist item id of the default hierarchy type is passed as @codelistId to both
            // statement variants below.
            int? codelistInternalId = (int)_monitoringDefaultHierarchyType.ToCodelistItemId();

            // With no product, only the rows restricted to products present in the monitoring are
            // inserted. With a product, a further condition narrows the insert to that product's
            // classification.
            if (productId == null)
            {
               // The last-answer select replaces the macro in the base insert, and the class-level
               // "only with products" condition is appended to the end of it.
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryAnswerClassificationRowStatement.Replace(AutomaticAnswerForHierarchiesMacro, selectLatAnsweStatementLocal) +
                                                                InsertTemporaryAnswerClassificationOnlyWithProductsInMonitoring,
                                                                true,
                                                                new DbIntParameter("@monitoringId", monitoringId),
                                                                new DbIntParameter("@codelistId", codelistInternalId),
                                                                new DbGuidParameter("@guId", guId),
                                                                new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                                                                new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                                                                new DbIntParameter("@cusId", customerId),
                                                                new DbIntParameter("@usrId", userId),
                                                                new DbIntParameter("@LastAnswerHierarchyInitType", LastAnswerHierarchyInitializationType));
            }
            else
            {
               // The product-table column that holds the value for this codelist is chosen from
               // the hierarchy type, so the product condition compares against the correct column.
               string productCodelistColumn = _monitoringDefaultHierarchyType.ToProductCodelistColumn();
               // The %PRODUCT_CODELIST_FIELD% placeholder is replaced by plain text substitution.
               // The column name therefore becomes part of the SQL itself rather than a parameter.
               string insertTemporaryAnswerClassificationRowOnlyProductCondition = InsertTemporaryAnswerClassificationRowOnlyProductConditionStatement.Replace("%PRODUCT_CODELIST_FIELD%", productCodelistColumn);

               // Order of concatenation: base insert, then the products-in-monitoring condition,
               // then the single-product condition. Both appended parts continue the same WHERE
               // clause.
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryAnswerClassificationRowStatement.Replace(AutomaticAnswerForHierarchiesMacro, selectLatAnsweStatementLocal) +
                                                                InsertTemporaryAnswerClassificationOnlyWithProductsInMonitoring +
                                                                insertTemporaryAnswerClassificationRowOnlyProductCondition,
                                                                true,
                                                                new DbIntParameter("@monitoringId", monitoringId),
                                                                new DbIntParameter("@productId", productId),
                                                                new DbIntParameter("@codelistId", codelistInternalId),
                                                                new DbGuidParameter("@guId", guId),
                                                                new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                                                                new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                                                                new DbIntParameter("@cusId", customerId),
                                                                new DbIntParameter("@usrId", userId),
                                                                new DbIntParameter("@LastAnswerHierarchyInitType", LastAnswerHierarchyInitializationType));
            }
         }
      }

      /// <summary>
      /// Ensures a temporary target row exists for this product and question, then reads it back.
      /// It returns null when no row is found, or when the row lacks either a description or a
      /// target value.
      /// </summary>
      internal FacingsMonitoringTarget GetFacingsMonitoringTarget(Guid guid, int monitoringId, FacingsMonitoringQuestion question, HistoricalMonitoringProduct monitoringProduct)
      {
         FacingsMonitoringTarget facingsMonitoringTarget = null;

         // A target row is inserted only when CheckIfAnswerRowShouldBeAdded allows it. Otherwise
         // the existing row, or none, is read below unchanged.
         if (CheckIfAnswerRowShouldBeAdded(guid, question.MonitoringQuestionInternalId, monitoringProduct.ProductInternalId))
         {
            // The Facings target type is converted to its database identifier and bound as
            // @MtFacings. The insert is limited to the given question, product and monitoring
            // within this Guid.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTmpMonitoringTargetRowStatement, true,
               new DbGuidParameter("guId", guid),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings), true),
               new DbIntParameter("productId", monitoringProduct.ProductInternalId),
               new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
               new DbIntParameter("monitoringId", monitoringId));
         }

         // ExecuteQueryTopOne yields at most one row. A null row is handled below, and the using
         // block disposes the row reader.
         using (DbDataReaderRow targetRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectTemporaryAnswerRowTargetStatemnt, true,
            new DbGuidParameter("guId", guid),
            new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
            new DbIntParameter("productId", monitoringProduct.ProductInternalId)))
         {
            if (targetRow != null)
            {
               string description = targetRow.GetStringValue("Description", true);
               int? targetValue = targetRow.GetIntValue("TargetValue");

               // Answer and AutomaticAnswer are stored as text, so the question's own parser turns
               // both into numbers before they are compared.
               int? answerValue = question.StringToAnswer(targetRow.GetStringValue("Answer", true));
               int? automaticAnswerValue = question.StringToAnswer(targetRow.GetStringValue("AutomaticAnswer", true));

               if (description != null && targetValue != null)
               {
                  // A manual answer takes priority over the automatic one. For example, Answer 4
                  // with AutomaticAnswer 7 gives 4, while a missing Answer with AutomaticAnswer 7
                  // gives 7.
                  int? answer = answerValue ?? automaticAnswerValue;

                  // Facings miss the target when the answer is below it. For example, target 5
                  // with answer 3 produces the exception variant, which also carries the product.
                  // Answer 5, or no answer at all, produces the plain target.
                  if (answer != null && answer < targetValue)
                  {
                     facingsMonitoringTarget = new FacingsMonitoringTargetException(monitoringProduct, question, description, targetValue.Value, answer);
                  }
                  else
                  {
                     facingsMonitoringTarget = new FacingsMonitoringTarget(question, description, targetValue.Value, answer);
                  }
               }
            }
         }

         return facingsMonitoringTarget;
      }

      /// <summary>
      /// Reads the category row for an out-of-stock question and builds its target. Only the
      /// automatic answer is used, and null is returned when the row, description or target value
      /// is missing.
      /// </summary>
      internal OutOfStockMonitoringTarget GetOutOfStockMonitoringTarget(Guid guid, OutOfStockMonitoringQuestion question, ProductCategory productCategory)
      {
         OutOfStockMonitoringTarget outOfStockMonitoringTarget = null;

         using (DbDataReaderRow targetRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectTemporaryAnswerCategoryRowTargetStatemnt, true,
            new DbGuidParameter("guId", guid),
            new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
            new DbIntParameter("categoryId", productCategory.ProductCategoryInternalId)))
         {
            if (targetRow != null)
            {
               string description = targetRow.GetStringValue("Description", true);
               // TargetValue is read as an integer and widened to decimal, so it can be compared
               // with the decimal category answer.
               decimal? targetValue = targetRow.GetIntValue("TargetValue");

               // Only AutomaticAnswer is read here. It is the category percentage written by
               // UpdateRecalculateAnswersProductCategoryRowDistributionOrOutOfStock.
               decimal? automaticAnswer = question.StringToCategoryAnswer(targetRow.GetStringValue("AutomaticAnswer", true));

               if (description != null && targetValue != null)
               {
                  // For out-of-stock the exception is raised when the value is above the target,
                  // the opposite of distribution. For example, target 10 with automatic answer
                  // 12.5 gives the exception variant, while 8 gives the plain target.
                  if (automaticAnswer != null && automaticAnswer > targetValue)
                  {
                     outOfStockMonitoringTarget = new OutOfStockMonitoringTargetException(productCategory, question, description, targetValue.Value, automaticAnswer);
                  }
                  else
                  {
                     outOfStockMonitoringTarget = new OutOfStockMonitoringTarget(question, description, targetValue.Value, automaticAnswer);
                  }
               }
            }
         }

         return outOfStockMonitoringTarget;
      }

      /// <summary>
      /// Reads the same category target statement as the out-of-stock method and builds a
      /// distribution target from the automatic answer. It returns null when the row, description
      /// or target value is missing.
      /// </summary>
      internal DistributionMonitoringTarget GetDistributionMonitoringTarget(Guid guid, DistributionMonitoringQuestion question, ProductCategory productCategory)
      {
         DistributionMonitoringTarget distributionMonitoringTarget = null;

         using (DbDataReaderRow targetRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectTemporaryAnswerCategoryRowTargetStatemnt, true,
            new DbGuidParameter("guId", guid),
            new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
            new DbIntParameter("categoryId", productCategory.ProductCategoryInternalId)))
         {
            if (targetRow != null)
            {
               string description = targetRow.GetStringValue("Description", true);
               decimal? targetValue = targetRow.GetIntValue("TargetValue");

               decimal? automaticAnswer = question.StringToCategoryAnswer(targetRow.GetStringValue("AutomaticAnswer", true));

               if (description != null && targetValue != null)
               {
                  // Distribution misses the target when the value is below it. For example, target
                  // 80 with automatic answer 66.67 gives the exception variant. A null automatic
                  // answer always gives the plain target.
                  if (automaticAnswer != null && automaticAnswer < targetValue)
                  {
                     distributionMonitoringTarget = new DistributionMonitoringTargetException(productCategory, question, description, targetValue.Value, automaticAnswer);
                  }
                  else
                  {
                     distributionMonitoringTarget = new DistributionMonitoringTarget(question, description, targetValue.Value, automaticAnswer);
                  }
               }
            }
         }

         return distributionMonitoringTarget;
      }

      /// <summary>
      /// Builds a share-of-shelf target from a category row. The row is looked up by the category
      /// question id rather than a product question id.
      /// </summary>
      internal ShareOfShelfMonitoringTarget GetShareOfShelfMonitoringTarget(Guid guid, ShareOfShelfMonitoringCategoryQuestion question, ProductCategory productCategory)
      {
         ShareOfShelfMonitoringTarget shareOfShelfMonitoringTarget = null;

         using (DbDataReaderRow targetRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectTemporaryAnswerCategoryRowTargetStatemnt, true,
            new DbGuidParameter("guId", guid),
            new DbIntParameter("questionId", question.MonitoringCategoryQuestionInternalId),
            new DbIntParameter("categoryId", productCategory.ProductCategoryInternalId)))
         {
            if (targetRow != null)
            {
               string description = targetRow.GetStringValue("Description", true);
               decimal? targetValue = targetRow.GetIntValue("TargetValue");

               // Both values go through the question's parser. A manual answer is then preferred
               // over the automatic one, the same rule the facings method uses.
               decimal? answerValue = question.StringToAnswer(targetRow.GetStringValue("Answer", true));
               decimal? automaticAnswerValue = question.StringToAnswer(targetRow.GetStringValue("AutomaticAnswer", true));

               if (description != null && targetValue != null)
               {
                  decimal? answer = answerValue ?? automaticAnswerValue;

                  // Share of shelf misses the target when the answer is below it. For example,
                  // target 30 with answer 25 gives the exception variant, and answer 30 gives the
                  // plain target.
                  if (answer != null && answer < targetValue)
                  {
                     shareOfShelfMonitoringTarget = new ShareOfShelfMonitoringTargetException(productCategory, question, description, targetValue.Value, answer);
                  }
                  else
                  {
                     shareOfShelfMonitoringTarget = new ShareOfShelfMonitoringTarget(question, description, targetValue.Value, answer);
                  }
               }
            }
         }

         return shareOfShelfMonitoringTarget;
      }

      /// <summary>
      /// Recomputes AutomaticAnswer for the category rows of one question, limited to the
      /// categories on the changed product's category path. Each row's value becomes the average of
      /// the effective answers, with the manual answer preferred, over all product rows in that
      /// category or below it. The average is multiplied by 100. For example, product answers 1, 0
      /// and 1 give 2 * 1.0000 / 3 * 100, about 66.67. Multiplying by 1.0000 forces non-integer
      /// division, so the result is not truncated to 0. Product rows where both values are null are
      /// left out of both the sum and the count. The instr(…) = 1 test holds when the category's
      /// path is a prefix of the product's category path.
      /// </summary>
      internal void UpdateRecalculateAnswersProductCategoryRowDistributionOrOutOfStock(Guid guid, int questionInternalId, int productInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            @"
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
           where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @qustionId
            and instr((select ProdCat.PRC_IDPath
                         from Product
                           join ProdCat
                             on ProdCat.PRC_ID = Product.PRC_ID 
                        where Product.PRD_ID = @productId), (select ProdCat.PRC_IDPath
                                                               from ProdCat
                                                              where ProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID)) = 1",
                                                              true,
                                                              new DbGuidParameter("@guId", guid),
                                                              new DbIntParameter("@qustionId", questionInternalId),
                                                              new DbIntParameter("@productId", productInternalId));
      }

      /// <summary>
      /// Keeps a distribution category row's UserActionID only while its automatic answer is below
      /// the target; otherwise the user action is set to null. For example, with target 80, an
      /// answer of 66.67 keeps the action and 90 clears it. A null answer or a null target also
      /// clears it. Only rows of the given question are touched, that question must be a
      /// distribution question of this monitoring, and the rows must lie on the product's category
      /// path. Run this after the answer recalculation so it reads the new AutomaticAnswer.
      /// </summary>
      internal void UpdateRecalculateUserActionsProductCategoryRowDistribution(Guid guid, int monitoringInternalId, DistributionMonitoringQuestion question, int productInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
         @"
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
                                                                               and MonitoringDefRow.MTDR_AnsType = @QDistribution)
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @qustionId
            and instr((select ProdCat.PRC_IDPath
                         from Product
                           join ProdCat
                             on ProdCat.PRC_ID = Product.PRC_ID 
                        where Product.PRD_ID = @productId), (select ProdCat.PRC_IDPath
                                                               from ProdCat
                                                              where ProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID)) = 1",
                                                              true,
                                                              new DbGuidParameter("@guId", guid),
                                                              new DbIntParameter("@monitoringId", monitoringInternalId),
                                                              new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
                                                              new DbIntParameter("@qustionId", question.MonitoringQuestionInternalId),
                                                              new DbIntParameter("@productId", productInternalId));
      }

      /// <summary>
      /// The out-of-stock counterpart of the distribution method. UserActionID survives only while
      /// the automatic answer is above the target. For example, with target 10, an answer of 12.5
      /// keeps the action and 8 clears it. The filter is restricted to out-of-stock questions of
      /// this monitoring and to categories on the product's category path.
      /// </summary>
      internal void UpdateRecalculateUserActionsProductCategoryRowOutOfStock(Guid guid, int monitoringInternalId, OutOfStockMonitoringQuestion question, int productInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            @"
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
                                                                               and MonitoringDefRow.MTDR_AnsType = @QOutOfStock)
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @qustionId
            and instr((select ProdCat.PRC_IDPath
                         from Product
                           join ProdCat
                             on ProdCat.PRC_ID = Product.PRC_ID 
                        where Product.PRD_ID = @productId), (select ProdCat.PRC_IDPath
                                                               from ProdCat
                                                              where ProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID)) = 1",
                                                              true,
                                                              new DbGuidParameter("@guId", guid),
                                                              new DbIntParameter("@monitoringId", monitoringInternalId),
                                                              new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
                                                              new DbIntParameter("@qustionId", question.MonitoringQuestionInternalId),
                                                              new DbIntParameter("@productId", productInternalId));
      }

      /// <summary>
      /// Applies the class-level facings user-action statement to one product row. It is bound by
      /// Guid, question and product, and all of its other logic sits in that statement.
      /// </summary>
      internal void UpdateRecalculateUserActionsProductRowFacings(Guid guid, FacingsMonitoringQuestion question, int productInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringRecalculateUserActionProductRowsFacingsStatement,
             true,
             new DbGuidParameter("@guId", guid),
             new DbIntParameter("@questionId", question.MonitoringQuestionInternalId),
             new DbIntParameter("@productId", productInternalId));
      }
   }
}

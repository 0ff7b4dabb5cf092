/*
 * Manages a per-session temporary store of monitoring answers in the database, keyed by a Guid,
 * through SQL statements run on DatabaseContext.Current.Database. Scalar lookups return a stored
 * answer, a user action or a product count for a brand node, codelist item or category subtree.
 * The sum queries total bool or int answers under a category, choosing a fragment for the answer
 * preference and splicing it into a SQL template. InsertProduct writes a product's rows,
 * initializes its questions in three ordered passes, and then derives linear space from facings.
 * RemoveProduct undoes a product in five deletes, and the last three methods fill targets and
 * category rows from macro-expanded statements.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Product = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.BusinessLayer.Monitorings
{
    internal partial class MonitoringAnswerTemporaryStorage
    {
        /// <summary>
        /// Looks up one question's stored automatic answer on a brand node within the temporary set
        /// for guId. The node is identified by both its brand id and its hierarchy id, because a
        /// brand alone does not name a unique row here.
        /// </summary>
        internal string GetProductBrandAutomaticAnswerFromDb(
            Guid guId,
            int productBrandId,
            int productBrandHierarchyId,
            int questionInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<string>(
                SelectMonitoringProductBrandRowAutomaticAnswerStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@questionId", questionInternalId),
                new DbIntParameter("@productBrandId", productBrandId),
                new DbIntParameter("@productBrandHierarchyId", productBrandHierarchyId));
        }

        internal string GetProductCodelistAnswerFromDb(
            Guid guId,
            int codelistInternalId,
            int codelistItemInternalId,
            int questionInternalId,
            bool automaticAnswer)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<string>(
                SelectMonitoringProductCodelistRowAnswerStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbBoolParamter("@automaticAnswer", automaticAnswer),
                new DbIntParameter("@questionId", questionInternalId),
                new DbIntParameter("@codelistInternalId", codelistInternalId),
                new DbIntParameter("@codelistItemInternalId", codelistItemInternalId));
        }

        /// <summary>
        /// Reads the user action recorded for a question on a product category row. The int? type
        /// lets the caller tell a missing value apart from a real zero.
        /// </summary>
        internal int? GetProductCategoryUserActionFromDb(Guid guId, int productCatId, int questionInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int?>(
                SelectMonitoringProductCategoryRowUserActionStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@questionId", questionInternalId),
                new DbIntParameter("@productCatId", productCatId));
        }

        /// <summary>
        /// Counts the products in the temporary set that fall under a brand node. The brand and
        /// hierarchy ids are taken from the ProductBrand object rather than passed in separately.
        /// </summary>
        internal int GetProductCountOfSubtree(Guid guId, ProductBrand productBrand)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(
                TmpProductCountOfSubtreeBrandStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@brandId", productBrand.ProductBrandInternalId),
                new DbIntParameter("@hierarchyId", productBrand.BrandHierarchyInternalId));
        }

        /// <summary>
        /// Counts products under a codelist item. The product column to filter on differs per
        /// codelist, so the column name is chosen from the codelist id and written into the SQL
        /// text.
        /// </summary>
        internal int GetProductCountOfSubtree(Guid guId, CodelistItem codelistItem)
        {
            // If CodelistInternalId matches none of the twelve cases, the name stays empty and the
            // macro is replaced with an empty string.
            var codelistFieldName = string.Empty;
            switch (codelistItem.CodelistInternalId)
            {
                case (int)CodelistItemId.ProductCodelist1:
                    {
                        codelistFieldName = Codelist1Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist2:
                    {
                        codelistFieldName = Codelist2Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist3:
                    {
                        codelistFieldName = Codelist3Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist4:
                    {
                        codelistFieldName = Codelist4Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist5:
                    {
                        codelistFieldName = Codelist5Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist6:
                    {
                        codelistFieldName = Codelist6Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist7:
                    {
                        codelistFieldName = Codelist7Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist8:
                    {
                        codelistFieldName = Codelist8Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist9:
                    {
                        codelistFieldName = Codelist9Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist10:
                    {
                        codelistFieldName = Codelist10Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist11:
                    {
                        codelistFieldName = Codelist11Field;
                        break;
                    }
                case (int)CodelistItemId.ProductCodelist12:
                    {
                        codelistFieldName = Codelist12Field;
                        break;
                    }
            }

            // A column name cannot be bound as a SQL parameter, so it is substituted into the
            // statement text. Only the twelve field constants above, or the empty string, can
            // reach this point, while the item id is still bound normally.
            var replacedStatement = TmpProductCountOfSubtreeCodelistStatement.Replace(CodelistFieldMacro, codelistFieldName);
            return DatabaseContext.Current.Database.ExecuteScalar<int>(
                replacedStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@codelistItemInternalId", codelistItem.CodelistItemInternalId));
        }

        /// <summary>
        /// Counts all products under a category subtree, with no condition on answers.
        /// </summary>
        internal int GetProductCountOfSubtree(Guid guId, ProductCategory productCategory)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(
                TmpProductCountOfSubtreeStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@prcId", productCategory.ProductCategoryInternalId));
        }

        /// <summary>
        /// Same category count, narrowed to products whose given question is answered (isAnswered
        /// true) or not answered (false). Each case runs its own statement, but both bind the same
        /// parameters.
        /// </summary>
        internal int GetProductCountOfSubtree(
            Guid guId,
            ProductCategory productCategory,
            bool isAnswered,
            MonitoringQuestion monitoringQuestion)
        {
            int productAmount;
            if (isAnswered)
            {
                productAmount = DatabaseContext.Current.Database.ExecuteScalar<int>(
                    TmpProductCountOfSubtreeQuestionIsAnsweredStatement,
                    true,
                    new DbGuidParameter("@guId", guId),
                    new DbIntParameter("@prcId", productCategory.ProductCategoryInternalId),
                    new DbIntParameter("questionId", monitoringQuestion.MonitoringQuestionInternalId));
            }
            else
            {
                productAmount = DatabaseContext.Current.Database.ExecuteScalar<int>(
                    TmpProductCountOfSubtreeQuestionIsNotAnsweredStatement,
                    true,
                    new DbGuidParameter("@guId", guId),
                    new DbIntParameter("@prcId", productCategory.ProductCategoryInternalId),
                    new DbIntParameter("questionId", monitoringQuestion.MonitoringQuestionInternalId));
            }

            return productAmount;
        }

        /// <summary>
        /// Totals bool answers of one question under a category that equal the given value. The
        /// PrefixOnlyAnswer placeholder is replaced with the fragment for the chosen preference:
        /// manual only, automatic only, manual before automatic, or automatic before manual.
        /// </summary>
        internal int? GetBoolAnswerSum(
            Guid guId,
            ProductCategory productCategory,
            MonitoringQuestion monitoringQuestion,
            PreferedMonitoringAnswerType preferedMonitoringAnswerType,
            bool answer)
        {
            // Stays empty if the preference matches none of the four cases, and then the empty
            // text is what gets executed.
            var statement = string.Empty;
            switch (preferedMonitoringAnswerType)
            {
                case PreferedMonitoringAnswerType.OnlyAnswer:
                    {
                        statement = TmpBoolAnswerSumOfSubtreeStatement.Replace(PrefixOnlyAnswer, AnswerPreferdAnswerTypeOnlyAnswerStatement);
                        break;
                    }

                case PreferedMonitoringAnswerType.OnlyAnswerFromDigitalMerchandising:
                    {
                        statement = TmpBoolAnswerSumOfSubtreeStatement.Replace(PrefixOnlyAnswer, AnswerPreferdAnswerTypeOnlyAutomativAnswerStatement);
                        break;
                    }

                case PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising:
                    {
                        statement = TmpBoolAnswerSumOfSubtreeStatement.Replace(PrefixOnlyAnswer, AnswerPreferdAnswerTypeAnswerBeforeAutomaticStatement);
                        break;
                    }

                case PreferedMonitoringAnswerType.AnswerFromDigitalMerchandisingBeforeAnswer:
                    {
                        statement = TmpBoolAnswerSumOfSubtreeStatement.Replace(PrefixOnlyAnswer, AnswerPreferdAnswerTypeAutomaticAnswerBeforeAnswerStatement);
                        break;
                    }
            }

            // The bool is bound as a string, so true becomes "1" and false becomes "0".
            return DatabaseContext.Current.Database.ExecuteScalar<int?>(
                statement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@questionId", monitoringQuestion.MonitoringQuestionInternalId),
                new DbStringParameter("@answer", answer ? "1" : "0"),
                new DbIntParameter("@prcId", productCategory.ProductCategoryInternalId));
        }

        /// <summary>
        /// Int counterpart of GetBoolAnswerSum. It uses the same four-way choice of preference
        /// fragment, spliced into TmpIntAnswerSumOfSubtreeStatement, and binds no answer value.
        /// </summary>
        internal int? GetIntAnswerSum(
            Guid guId,
            ProductCategory productCategory,
            MonitoringQuestion monitoringQuestion,
            PreferedMonitoringAnswerType preferedMonitoringAnswerType)
        {
            var statement = string.Empty;
            switch (preferedMonitoringAnswerType)
            {
                case PreferedMonitoringAnswerType.OnlyAnswer:
                    {
                        statement = TmpIntAnswerSumOfSubtreeStatement.Replace(PrefixOnlyAnswer, AnswerPreferdAnswerTypeOnlyAnswerStatement);
                        break;
                    }

                case PreferedMonitoringAnswerType.OnlyAnswerFromDigitalMerchandising:
                    {
                        statement = TmpIntAnswerSumOfSubtreeStatement.Replace(PrefixOnlyAnswer, AnswerPreferdAnswerTypeOnlyAutomativAnswerStatement);
                        break;
                    }

                case PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising:
                    {
                        statement = TmpIntAnswerSumOfSubtreeStatement.Replace(PrefixOnlyAnswer, AnswerPreferdAnswerTypeAnswerBeforeAutomaticStatement);
                        break;
                    }

                case PreferedMonitoringAnswerType.AnswerFromDigitalMerchandisingBeforeAnswer:
                    {
                        statement = TmpIntAnswerSumOfSubtreeStatement.Replace(PrefixOnlyAnswer, AnswerPreferdAnswerTypeAutomaticAnswerBeforeAnswerStatement);
                        break;
                    }
            }

            // Read as long? because a sum of many int answers can go past the int range before it
            // is narrowed below.
            var result = DatabaseContext.Current.Database.ExecuteScalar<long?>(
                statement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@prcId", productCategory.ProductCategoryInternalId),
                new DbIntParameter("@questionId", monitoringQuestion.MonitoringQuestionInternalId));

            // Null means the query gave no sum, and that is passed on instead of being turned into
            // zero.
            if (!result.HasValue)
            {
                return null;
            }

            // Large totals are clamped rather than allowed to overflow. For example, 3,000,000,000
            // comes back as 2,147,483,647, while 1,250 is converted unchanged.
            return result.Value > int.MaxValue ? int.MaxValue : Convert.ToInt32(result);
        }

        /// <summary>
        /// Adds one product to the temporary answer set for monitoringAnswer. It first inserts the
        /// product's rows, then initializes questions in three passes (top-level, sub-questions,
        /// calculated), and last fills linear space from facings if both questions exist.
        /// </summary>
        internal void InsertProduct(IMonitoringAnswerInternal monitoringAnswer, int productInternalId)
        {
            // The insert is marked with @initPrd and @productList both false. The brand rows it
            // produces depend on the configured hierarchy type and on the date from
            // CurrentDateTime, so the date can be controlled through that singleton.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertTmpMonitoringRowsStatement,
                true,
                new DbGuidParameter("@guId", monitoringAnswer.TemporaryAnswerInternalId),
                new DbBoolParamter("@initPrd", false),
                new DbBoolParamter("@productList", false),
                new DbIntParameter("@productId", productInternalId),
                new DbIntParameter("@brandHierarchyType", BrandHierarchyTypeValue),
                new DbDateParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get()));

            // These record the facings question and the linear-space question whose init type is
            // FacingsInitializationType. If several rows match across the passes, the last one
            // read wins.
            int? facingsQuestion = null;
            int? linearSpaceQuestionForCalculation = null;

            // A single parameter list shared by every InitializeQuestionInternal call in all three
            // passes. It supplies the monitoring, the session Guid, the product and the numeric
            // codes of every question data type, so the init statements can test question types by
            // parameter.
            var dbParameters = new List<DbParameter>
                                   {
                                       new DbIntParameter("@mtdId", monitoringAnswer.MonitoringId),
                                       new DbGuidParameter("@guId", monitoringAnswer.TemporaryAnswerInternalId),
                                       new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings)),
                                       new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text),
                                       new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal),
                                       new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer),
                                       new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical),
                                       new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date),
                                       new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany),
                                       new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image),
                                       new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                                       new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
                                       new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
                                       new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                                       new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance),
                                       new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price),
                                       new DbIntParameter("@productId", productInternalId)
                                   };

            // First pass: questions read with the flag false. For these, null is passed for both
            // the super-question id and the condition.
            using (var dataReader = GetAllInitQuestion(monitoringAnswer.MonitoringId, false))
            {
                foreach (var dataReaderData in dataReader)
                {
                    // QuestionId is required: .Value throws if the column is null. A null InitType
                    // falls back to 0.
                    var questionInternalId = dataReaderData.GetIntValue("QuestionId").Value;
                    var initType = dataReaderData.GetIntValue("InitType") ?? 0;
                    var initParam = dataReaderData.GetStringValue("InitParam");
                    var answerType = dataReaderData.GetIntValue("AnsType");
                    if (answerType == (int)MonitoringQuestionDataType.Facings)
                    {
                        facingsQuestion = questionInternalId;
                    }

                    // A linear-space question set to be initialized from facings is only
                    // remembered here, not initialized, because its values come from the facings
                    // answers after all passes have run.
                    if (answerType == (int)MonitoringQuestionDataType.LinearSpace && initType == FacingsInitializationType)
                    {
                        linearSpaceQuestionForCalculation = questionInternalId;
                    }
                    else
                    {
                        InitializeQuestionInternal(
                            questionInternalId,
                            null,
                            initType,
                            initParam,
                            monitoringAnswer,
                            productInternalId,
                            null,
                            dbParameters);
                    }
                }
            }

            // Second pass: questions read with the flag true. These pass their SuperId and
            // Condition, so each one is initialized under its parent question.
            using (var dataReader = GetAllInitQuestion(monitoringAnswer.MonitoringId, true))
            {
                foreach (var dataReaderData in dataReader)
                {
                    var questionInternalId = dataReaderData.GetIntValue("QuestionId").Value;
                    var initType = dataReaderData.GetIntValue("InitType") ?? 0;
                    var initParam = dataReaderData.GetStringValue("InitParam");
                    var superQuestionId = dataReaderData.GetIntValue("SuperId");
                    var answerType = dataReaderData.GetIntValue("AnsType");
                    if (answerType == (int)MonitoringQuestionDataType.Facings)
                    {
                        facingsQuestion = questionInternalId;
                    }

                    if (answerType == (int)MonitoringQuestionDataType.LinearSpace && initType == FacingsInitializationType)
                    {
                        linearSpaceQuestionForCalculation = questionInternalId;
                    }
                    else
                    {
                        // The condition is read only for questions that are actually initialized
                        // in this pass.
                        var condition = dataReaderData.GetStringValue("Condition");
                        InitializeQuestionInternal(
                            questionInternalId,
                            superQuestionId,
                            initType,
                            initParam,
                            monitoringAnswer,
                            productInternalId,
                            condition,
                            dbParameters);
                    }
                }
            }

            // Calculated questions run after both initialization passes. They are not checked for
            // facings or linear space and are always given their super id and condition.
            using (var dataReader = GetAllCalculatedQuestion(monitoringAnswer.MonitoringId))
            {
                foreach (var dataReaderData in dataReader)
                {
                    var questionInternalId = dataReaderData.GetIntValue("QuestionId").Value;
                    var initType = dataReaderData.GetIntValue("InitType") ?? 0;
                    var initParam = dataReaderData.GetStringValue("InitParam");
                    var condition = dataReaderData.GetStringValue("Condition");
                    var superQuestionId = dataReaderData.GetIntValue("SuperId");

                    InitializeQuestionInternal(
                        questionInternalId,
                        superQuestionId,
                        initType,
                        initParam,
                        monitoringAnswer,
                        productInternalId,
                        condition,
                        dbParameters);
                }
            }

            // Runs only when both a facings question and a facings-driven linear-space question
            // were found. For example, with facings question 12 and linear-space question 15,
            // question 15's answers for this product are filled from question 12's answers.
            if (facingsQuestion.HasValue && linearSpaceQuestionForCalculation.HasValue)
            {
                InitLinearSpaceAnswersFromFacingsAnswer(
                    monitoringAnswer.TemporaryAnswerInternalId,
                    linearSpaceQuestionForCalculation.Value,
                    facingsQuestion.Value,
                    productInternalId);
            }
        }

        /// <summary>
        /// Removes one product from the temporary set for guId by running five deletes in order:
        /// answer rows, available products, category rows, brand rows and product actions. Each
        /// delete is scoped to the Guid and the product id.
        /// </summary>
        internal void RemoveProduct(Guid guId, int productInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteTmpMonitoringRowsStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@productId", productInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteTmpMonitoringAvailableProductsStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@productId", productInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteTmpMonitoringProductCategoryRowsStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@productId", productInternalId));

            // The brand-row delete also needs the hierarchy type and current date, matching the
            // parameters the insert in InsertProduct used to create those rows.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteTemporaryProductBrandRowsStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@productId", productInternalId),
                new DbIntParameter("@brandHierarchyType", BrandHierarchyTypeValue),
                new DbDateParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get()));

            DatabaseContext.Current.Database.ExecuteNonQuery(
                TmpDeleteMonitoringProductActionStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@productId", productInternalId));
        }

        /// <summary>
        /// Fills monitoring targets for the session from the monitoring, customer and sales team.
        /// It uses the date passed in by the caller rather than CurrentDateTime, so targets follow
        /// the given initDate.
        /// </summary>
        internal void InitMonitoringTargets(Guid guId, int monitoringId, int customerId, int salesTeamId, DateTime initDate)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InitMonitoringTargetsStatement,
                true,
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@monitoringId", monitoringId),
                new DbDateParameter("@currentDateTime", initDate),
                new DbIntParameter("@customerId", customerId),
                new DbIntParameter("@salesTeamId", salesTeamId));
        }

        internal void InitProductTargetsMonitoring(Guid guId, int monitoringId, int? productId)
        {
            var optionalStatement = productId.HasValue ? UpdateTemporaryAnswerRowTargetsEditableMonitoringOnlyProductStatement : string.Empty;
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateTemporaryAnswerRowTargetsEditableMonitoringStatement + optionalStatement,
                true,
                new DbIntParameter("@monitoringId", monitoringId),
                new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings)),
                new DbIntParameter("@productId", productId),
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings));
        }

        /// <summary>
        /// Inserts category answer rows for the session from a template with two macros. The
        /// category-condition macro limits rows to categories that contain products in the
        /// monitoring, and the hierarchy macro receives the last-answer select built below. A
        /// product-only fragment is appended when productId has a value.
        /// </summary>
        internal void InsertTemporaryAnswerCategoryRows(Guid guId, int monitoringId, int userId, int customerId, int? productId)
        {
            var optionalStatement = productId.HasValue ? InsertTemporaryAnswerCategoryRowOnlyProductConditionStatement : string.Empty;
            // When the LastAnswerFollow setting is User, last answers are taken only from the same
            // user. Otherwise the user condition is left out.
            var stmt = SelectLastAnswerProdCatStatement.Replace(
                AutomaticAnswerForHierarchiesFollowUserMacro,
                (int)Configuration.LastAnswerFollow == (int)LastAnswerFollow.User ? LastAnswerProdCatFollowUserConditionStatement : string.Empty);

            // The category macro is replaced before stmt is spliced in, so that Replace cannot
            // alter text inside stmt. The customer and user ids, together with
            // LastAnswerHierarchyInitializationType, feed the last-answer lookup.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertTemporaryAnswerCategoryRowStatement.Replace(
                    InsertCategoryConditionMacro,
                    InsertOnlyCategoryWithProductInMonitoring)
                    .Replace(AutomaticAnswerForHierarchiesMacro, stmt) + optionalStatement,
                true,
                new DbIntParameter("@monitoringId", monitoringId),
                new DbStringParameter("@MtShareOfShelf", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.ShareOfShelf)),
                new DbStringParameter("@MtDistribution", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Distribution)),
                new DbStringParameter("@MtOutOfStock", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.OutOfStock)),
                new DbIntParameter("@productId", productId),
                new DbGuidParameter("@guId", guId),
                new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
                new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
                new DbIntParameter("@cusId", customerId),
                new DbIntParameter("@usrId", userId),
                new DbIntParameter("@LastAnswerHierarchyInitType", LastAnswerHierarchyInitializationType));
        }
    }
}

/*
 * Keeps per-GuID temporary monitoring answers in the database, one row for each question and
 * product, and derives category-level rows from them. The answer, automatic-answer and user-action
 * writers all follow the same pattern. Each first calls CheckIfAnswerRowShouldBeAdded, then runs
 * an insert when that returns true and an update keyed on GuID, question and product when it
 * returns false. The category, brand and classification methods run set-based statements over
 * every row of a GuID. All calls go through DatabaseContext.Current.Database and the class's SQL
 * statement members, so the rows being read must already be written when the readers run.
 */
#pragma warning disable 618
// ReSharper disable CheckNamespace
#pragma warning disable 1591
// ReSharper disable ConvertToConstant.Local
// ReSharper disable once CheckNamespace
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
// ReSharper restore CheckNamespace
	internal partial class MonitoringAnswerTemporaryStorage
	    {
            /// <summary>
            /// Copies available products into temporary storage for one GuID and monitoring. The
            /// question-type ids, the brand hierarchy type and the current time are bound as fixed
            /// parameters. The current time is read once per call, so every row written by this
            /// statement sees the same timestamp.
            /// </summary>
            internal void InsertTemporaryMonitoringAvailableProductsFromTemporaryMonitoringAnswerRowsOutInitProducts(Guid guId, int monitoringId, string additionalConditionStatement, IEnumerable<DbParameter> additionalDbParameters)
	        {
	            #region Parameter Variables
	            var parameters = new List<DbParameter>()
	                {
	                    new DbGuidParameter("@guId", guId),
	                    new DbBoolParamter("@initPrd", false),
                        new DbBoolParamter("@productList", false),
                        new DbIntParameter("@mtdId", monitoringId),
                        new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text),
                        new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal),
                        new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer),
                        new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical),
                        new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date),
                        new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany),
                        new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image),
                        new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                        new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                        new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
                        new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
                        new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance),
                        new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price),
                        new DbIntParameter("@brandHierarchyType", BrandHierarchyTypeValue),
                        new DbDateParameter("@currentDateTimeBrand",CurrentDateTime.Instance.Get())
	                };
	            #endregion Parameter Variables

                // A caller's extra parameter is added only if no parameter with that name is
                // already in the list. The built-in names always win, and among duplicate extras
                // the first one wins. Names are compared with case-sensitive ordinal equality, so
                // "@MTDID" would be kept beside "@mtdId". Passing null for additionalDbParameters
                // throws in the foreach.
                foreach (var additionalDbParameter in additionalDbParameters)
                    if (!parameters.Exists(x => x.Name.Equals(additionalDbParameter.Name)))
                        parameters.Add(additionalDbParameter);

                // additionalConditionStatement is appended directly after the base statement text.
                // It must therefore be a valid continuation of that SQL, and any parameters it
                // uses must come in through additionalDbParameters. A null condition concatenates
                // as an empty string and leaves the base statement unchanged.
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryMonitoringAvailableProductsFromTemporaryMonitoringAnswerRowsOutInitProductsStatement + additionalConditionStatement, true, parameters.ToArray());
	        }

            /// <summary>
            /// Returns the scalar bool from the existence check for this GuID, question and
            /// product. The other methods treat true as meaning no row exists yet, so an insert is
            /// needed. They treat false as meaning a row exists to update or delete.
            /// </summary>
            internal bool CheckIfAnswerRowShouldBeAdded(Guid guid, int questionId, int productId)
            {
                return
                    DatabaseContext.Current.Database.ExecuteScalar<bool>(CheckProductInTemporaryMonitoringAnswerRowsStatement, true,
                                                                     new DbGuidParameter("@guId", guid),
                                                                     new DbIntParameter("@questionId", questionId),
                                                                     new DbIntParameter("@productId", productId));
            }

            /// <summary>
            /// Writes the user's answer and photo state for one product and question. It inserts a
            /// row the first time and overwrites it afterwards. On the update path only Answer,
            /// PhotoUploaded and PhotoCreatedAt change, so monitoringId and the facings values
            /// matter only when the row is created.
            /// </summary>
            internal void UpdateAnswer(Guid guId, int monitoringId, int productId, int questionInternalId, string answerString, bool isPhotoUploaded, DateTime? lastPhotoModification)
	        {
	            // In both branches a null, empty or whitespace-only answer is stored as database
	            // null rather than as text, so "  " and null give the same row.
	            if (CheckIfAnswerRowShouldBeAdded(guId, questionInternalId, productId))
	                DatabaseContext.Current.Database.ExecuteNonQuery(InsertTmpMonitoringRowStatement, true,
	                                            new DbStringParameter("@answer", string.IsNullOrWhiteSpace(answerString) ? null : answerString),
	                                            new DbGuidParameter("@guId", guId),
	                                            new DbIntParameter("@monitoringId", monitoringId),
	                                            new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
	                                            new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings)),
	                                            new DbIntParameter("@questionId", questionInternalId),
	                                            new DbIntParameter("@productId", productId),
	                                            new DbBoolParamter("@isPhotoUploaded", isPhotoUploaded),
	                                            new DbDateTimeParameter("@lastPhotoModification", lastPhotoModification));
	            else
	                DatabaseContext.Current.Database.ExecuteNonQuery(@"
         update TemporaryMonitoringAnswerRows 
            set Answer = @answer, PhotoUploaded = @isPhotoUploaded, PhotoCreatedAt = @lastPhotoModification
          where GuID = @guId  
            and QuestionID = @questionId
            and ProductId = @productId", true,
	                                            new DbStringParameter("@answer", string.IsNullOrWhiteSpace(answerString) ? null : answerString),
	                                            new DbGuidParameter("@guId", guId),
	                                            new DbIntParameter("@questionId", questionInternalId),
	                                            new DbIntParameter("@productId", productId),
	                                            new DbBoolParamter("@isPhotoUploaded", isPhotoUploaded),
	                                            new DbDateTimeParameter("@lastPhotoModification", lastPhotoModification));
	        }

            /// <summary>
            /// Deletes the row for this GuID, product and question, and reports whether one was
            /// there. When no row exists, nothing is executed and the method returns false.
            /// </summary>
            internal bool RemoveAnswerRow(Guid guId, int productId, int questionInternalId)
	        {
	            // The existence check's result is inverted, because true from it means the row is
	            // absent.
	            var AnswerRowExisted = !CheckIfAnswerRowShouldBeAdded(guId, questionInternalId, productId);

	            if (AnswerRowExisted)
	                DatabaseContext.Current.Database.ExecuteNonQuery(@"
         delete from TemporaryMonitoringAnswerRows 
          where GuID = @guId
            and ProductID = @productId
            and QuestionId = @questionId", true,
	                                            new DbGuidParameter("@guId", guId),
	                                            new DbIntParameter("@questionId", questionInternalId),
	                                            new DbIntParameter("@productId", productId));
	            // The returned value reflects the state before the delete, not a second lookup.
	            return AnswerRowExisted;
	        }

            /// <summary>
            /// Upserts the automatic answer for one product and question. Unlike UpdateAnswer, the
            /// string is passed through unchanged, so whitespace is stored as given and is not
            /// turned into null. monitoringId and the facings values are bound only on the insert
            /// path.
            /// </summary>
            internal void UpdateAutomaticAnswer(Guid guId, int monitoringId, int productId, int questionInternalId, string automaticAnswerString)
	        {
	            if (CheckIfAnswerRowShouldBeAdded(guId, questionInternalId, productId))
	                DatabaseContext.Current.Database.ExecuteNonQuery(InsertTmpMonitoringAutomaticAnswerRowStatement, true,
	                                            new DbStringParameter("@automaticAnswer", automaticAnswerString),
	                                            new DbGuidParameter("@guId", guId),
	                                            new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
	                                            new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings)),
                                                new DbIntParameter("@monitoringId", monitoringId),
	                                            new DbIntParameter("@questionId", questionInternalId),
	                                            new DbIntParameter("@productId", productId));
	            else
	                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringRowAutomaticAnswerStatement, true,
	                                            new DbStringParameter("@automaticAnswer", automaticAnswerString),
	                                            new DbGuidParameter("@guId", guId),
	                                            new DbIntParameter("@questionId", questionInternalId),
	                                            new DbIntParameter("@productId", productId));
	        }

            /// <summary>
            /// Upserts the user action for one product and question using the same insert-or-update
            /// choice. userActionInternalId may be null, and the value is bound as given on both
            /// paths.
            /// </summary>
            internal void UpdateUserAction(System.Guid guId, int monitoringId, int productId, int questionInternalId, int? userActionInternalId)
	        {
	            if (CheckIfAnswerRowShouldBeAdded(guId, questionInternalId, productId))
	                DatabaseContext.Current.Database.ExecuteNonQuery(InsertTmpMonitoringUserActionRowStatement, true,
	                                            new DbIntParameter("@userActionID", userActionInternalId),
	                                            new DbGuidParameter("@guId", guId),
	                                            new DbIntParameter("@monitoringId", monitoringId),
	                                            new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
	                                            new DbStringParameter("@MtFacings",
	                                                                  _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(
	                                                                      MonitoringTargetType.Facings)),
	                                            new DbIntParameter("@questionId", questionInternalId),
	                                            new DbIntParameter("@productId", productId));
	            else
	                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringRowUserActionStatement, true,
	                                            new DbIntParameter("@userActionID", userActionInternalId),
	                                            new DbGuidParameter("@guId", guId),
	                                            new DbIntParameter("@questionId", questionInternalId),
	                                            new DbIntParameter("@productId", productId));
	        }

            /// <summary>
            /// Returns true when ExecuteQueryTopOne returns a reader for the all-products-answered
            /// statement, and false when it returns null. Only the GuID and the question-type ids
            /// are bound to the statement. The using block disposes the reader before the result
            /// reaches the caller, so no rows are read here.
            /// </summary>
            internal bool CheckNotAllInitProductsAnswered(Guid guId, int monitoringId)
	        {
	            using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckAllProductsAnsweredStatement, true,
                                                                                         new DbGuidParameter("@guId", guId),
                                                                                         new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text),
                                                                                         new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal),
                                                                                         new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer),
                                                                                         new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical),
                                                                                         new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date),
                                                                                         new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany),
                                                                                         new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image),
                                                                                         new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                                                                                         new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                                                                                         new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
                                                                                         new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
                                                                                         new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance),
                                                                                         new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price)))
	                return dataReader != null;
	        }

            /// <summary>
            /// Fills the temporary product-category rows for a GuID from one monitoring answer. The
            /// share-of-shelf id comes from the category question-type enum, and the other three
            /// ids come from the product question-type enum.
            /// </summary>
            internal void InsertProductCategoryRowsFromMonitoringAnsOutInitProdCat(Guid guId, int monitoringId, int answerInternalId)
	        {
	            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTmpMonitoringProductCategoryRowsFromMonitoringAnsOutInitProdCatStatement, true,
                                                                 new DbGuidParameter("@guId", guId),
	                                                             new DbIntParameter("@mtdId", monitoringId),
                                                                 new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
	                                                             new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
	                                                             new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
	                                                             new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
	                                                             new DbIntParameter("@mtaId", answerInternalId));
	        }

            /// <summary>
            /// Runs the category-row update for every row of the GuID against one monitoring answer
            /// id.
            /// </summary>
            internal void UpdateAllTemporaryProductCategoryRow(Guid guId, int monitoringAnswerInternalId)
	        {
	            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowsStatement, true,
	                new DbGuidParameter("@guId", guId),
	                new DbIntParameter("@monitoringAnswerId", monitoringAnswerInternalId));
	        }             
            /// <summary>
            /// Does the same as the category variant above, but for the brand rows.
            /// </summary>
            internal void UpdateAllTemporaryProductBrandRow(Guid guId, int monitoringAnswerInternalId)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductBrandRowsStatement, true,
                    new DbGuidParameter("@guId", guId),
                    new DbIntParameter("@monitoringAnswerId", monitoringAnswerInternalId));
            }

            /// <summary>
            /// Does the same as the category variant above, but for the classification rows.
            /// </summary>
            internal void UpdateAllTemporaryProductClassificationRow(Guid guId, int monitoringAnswerInternalId)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductClassificationRowsStatement, true,
                    new DbGuidParameter("@guId", guId),
                    new DbIntParameter("@monitoringAnswerId", monitoringAnswerInternalId));
            }

            /// <summary>
            /// Rebuilds automatic answers on category rows in three steps. First it updates the
            /// existing rows, then it inserts rows from the insert statement, and finally it
            /// recomputes the distribution and out-of-stock questions from product rows. Because
            /// the last step runs after the other two, its averages replace whatever the first two
            /// statements left in AutomaticAnswer for those question types.
            /// monitoringAnswerInternalId may be null and is bound as given.
            /// </summary>
            internal void ReloadAllTemporaryProductCategoryRowAutomaticAnswers(Guid guId, int monitoringInternalId, int? monitoringAnswerInternalId)
	        {
	            // Uses the update statement for existing category rows of this GuID and monitoring
	            // answer.
	            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowsAutomatiAnswersStatement, false,
	                                                             new DbGuidParameter("@guId", guId),
	                                                             new DbIntParameter("@monitoringAnswerId", monitoringAnswerInternalId));
	            // Binds share-of-shelf, out-of-stock and distribution ids to the insert statement
	            // along with the GuID and monitoring answer id.
	            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTmpMonitoringProductCategoryRowsAutomatiAnswersStatement, false,
	                                                             new DbGuidParameter("@guId", guId),
	                                                             new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                 new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
                                                                 new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
	                                                             new DbIntParameter("@monitoringAnswerId", monitoringAnswerInternalId));

                // Runs the recomputation last so it sees the category rows as the two statements
                // above leave them.
                UpdateAllTemporaryProductCategoryRowAutomaticAnswersDistributionAndOutOfStock(guId, monitoringInternalId);	                                                             
	        }

            /// <summary>
            /// Recomputes distribution and out-of-stock results on the category rows of a GuID. It
            /// then runs two further statements that recalculate the user-action category rows for
            /// each of those question types in turn.
            /// </summary>
            internal void UpdateAllTemporaryProductCategoryRowAutomaticAnswersDistributionAndOutOfStock(Guid guId, int monitoringInternalId)
	        {
	            // Sets each category row's AutomaticAnswer to a percentage averaged over the
	            // product rows of the same GuID and question. For each product row the manual
	            // Answer is used when present, otherwise the AutomaticAnswer. Rows where both are
	            // null drop out of the sum and the count. A product counts when its category's
	            // PRC_IDPath starts with the category row's own path, so the category and all of
	            // its descendants are covered. Multiplying by 1.0000 makes the division
	            // fractional. For example, answers 1, 0 and 1 give 2.0000 / 3 = 0.6667, which
	            // times 100 is 66.67 rather than 0 from integer division. Only questions of this
	            // monitoring whose answer type is distribution or out-of-stock are touched.
	            DatabaseContext.Current.Database.ExecuteNonQuery(@"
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
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID in (select MonitoringDefRow.MTDR_ID
                                                                              from MonitoringDefRow
                                                                             where MonitoringDefRow.MTD_ID = @monitoringId
                                                                               and MonitoringDefRow.MTDR_AnsType in (@QDistribution, @QOutOfStock))", false,
	                                                             new DbGuidParameter("@guId", guId),
                                                                 new DbIntParameter("@monitoringId", monitoringInternalId),
                                                                 new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
	                                                             new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution));

                // Recalculates the user-action rows for the distribution question type. It runs
                // after the averages above have been written.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringRecalculateUserActionProductCategoryRowsDistributionStatement, false,
	                                                             new DbGuidParameter("@guId", guId),
                                                                 new DbIntParameter("@monitoringId", monitoringInternalId),	                                                             
	                                                             new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution));

	            // Recalculates the user-action rows for the out-of-stock question type. It binds
	            // only the out-of-stock id, so each of the two statements handles a single
	            // question type.
	            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringRecalculateUserActionProductCategoryRowsOutOfStockStatement, false,
	                                                             new DbGuidParameter("@guId", guId),
                                                                 new DbIntParameter("@monitoringId", monitoringInternalId),
	                                                             new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock));
	        }       
	    }
}

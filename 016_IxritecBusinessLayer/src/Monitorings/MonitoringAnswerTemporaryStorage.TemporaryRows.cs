/*
 * Keeps the temporary answer rows of a monitoring answer, keyed by a Guid, in the database: it
 * deletes them, copies them into historical tables under an answer id, and fills them with
 * automatic and initial answers. Every method runs one or more SQL statement constants of the
 * class through DatabaseContext.Current.Database. Question data types go to the SQL as integer
 * parameters, so the statements can compare answer types without hard-coded numbers. The init
 * methods read init-question rows and, for each row, build the SQL text by replacing macros with
 * fragments from PrepareAdditionalStatementsAndParametersForInitialization.
 * InitAnswerAllTemporaryRow handles unconditional questions first, then conditional ones, then
 * calculated and empty-condition questions.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.Repository;

namespace Ixritec.BusinessLayer.Monitorings
{
	internal partial class MonitoringAnswerTemporaryStorage
	{
		private const int BrandHierarchyTypeValue = 10;

		internal MonitoringAnswerTemporaryStorage(MonitoringDefaultHierarchyType monitoringDefaultHierarchyType, EditableMonitoringAnswer editableMonitoringAnswer)
		{
			_monitoringDefaultHierarchyType = monitoringDefaultHierarchyType;
			_monitoringTargetTypeToDbValueConvertor = new MonitoringTargetTypeToDbValueConvertor();
			// The product repository needs the answer through its internal interface.
			_monitoringProductRepository = new MonitoringProductRepository(editableMonitoringAnswer);
		}

		/// <summary>
		/// Both Guids go to a single statement, so what happens to the rows of the old and the new
		/// Guid depends entirely on that statement's SQL.
		/// </summary>
		internal void DeleteUpdateTemporaryMonitoringAvailableProducts(Guid oldGuid, Guid newGuid)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteUpdateTemporaryMonitoringAvailableProductsStatement, true,
			                                                 new DbGuidParameter("@newGuId", newGuid),
			                                                 new DbGuidParameter("@oldGuId", oldGuid));
		}

		/// <summary>
		/// With reInit true, DeleteOnlyEmptyTemporaryAnswerRowsStatement runs instead of
		/// DeleteTemporaryAnswerRowsStatement; both get the Guid as their only parameter.
		/// </summary>
		internal void DeleteTemporaryAnswerRows(Guid guId, bool reInit)
		{
			if (reInit)
			{
				DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOnlyEmptyTemporaryAnswerRowsStatement, true,
				                                                 new DbGuidParameter("@guId", guId));
			}
			else
			{
				DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryAnswerRowsStatement, true,
				                                                 new DbGuidParameter("@guId", guId));
			}
		}

		internal void DeleteTemporaryAvailableProducts(Guid guid)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryMonitoringAvailableProductsStatement, true,
			                                                 new DbGuidParameter("@guId", guid));
		}

		internal void DeleteTemporaryAnswerProductCategoryRows(Guid guId)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryAnswerProductCategoryRowsStatement, true,
			                                                 new DbGuidParameter("@guId", guId));
		}

		internal void DeleteTemporaryAnswerProductBrandRows(Guid guId)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryAnswerProductBrandRowsStatement,
			                                                 true, new DbGuidParameter("@guId", guId));
		}

		internal void DeleteTemporaryAnswerProductClassificationRows(Guid guId)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryAnswerProductClassificationRowsStatement,
			                                                 true, new DbGuidParameter("@guId", guId));
		}

		internal void DeleteMonitoringAction(Guid guId)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(TmpDeleteMonitoringActionStatement, true,
			                                                 new DbGuidParameter("@guId", guId));
		}

		internal void DeleteTemporaryMonitoringTargets(Guid guId)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryMonitoringTargetsStatement, true,
			                                                 new DbGuidParameter("@guId", guId));
		}

		/// <summary>
		/// Copies the temporary data of guId into five historical statements in a fixed order:
		/// available products, answers, product categories, product brands, product
		/// classifications. Each statement is tied to answerInternalId. No transaction is opened
		/// here, so if a later statement fails, the earlier inserts have already run.
		/// </summary>
		internal void InsertHistoricalMonitoringRows(Guid guId, int answerInternalId)
		{
			// This is the one statement here that also gets the brand hierarchy value and a
			// timestamp. The timestamp is read from CurrentDateTime.Instance once, at this call.
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertHistoricalMonitoringAvailableProductsStatement, true,
			                                                 new DbIntParameter("@monitoringAnswerId", answerInternalId),
			                                                 new DbGuidParameter("@guId", guId),
															 new DbIntParameter("@brandHierarchyType", BrandHierarchyTypeValue),
															 new DbDateParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get())
															);

			DatabaseContext.Current.Database.ExecuteNonQuery(InsertHistoricalMonitoringAnswersStatement, true,
			                                                 new DbIntParameter("@monitoringAnswerId", answerInternalId),
			                                                 new DbGuidParameter("@guId", guId));

			DatabaseContext.Current.Database.ExecuteNonQuery(InsertHistoricalMonitoringProductCategoriesStatement, true,
			                                                 new DbIntParameter("@monitoringAnswerId", answerInternalId),
			                                                 new DbGuidParameter("@guId", guId));

			DatabaseContext.Current.Database.ExecuteNonQuery(InsertHistoricalMonitoringProductBrandsStatement, true,
			                                                 new DbIntParameter("@monitoringAnswerId", answerInternalId),
			                                                 new DbGuidParameter("@guId", guId));

			DatabaseContext.Current.Database.ExecuteNonQuery(InsertHistoricalMonitoringProductClassificationStatement, true,
			                                                 new DbIntParameter("@monitoringAnswerId", answerInternalId),
			                                                 new DbGuidParameter("@guId", guId));
		}

		/// <summary>
		/// Runs four statements in this order: update the linear-space answers, insert automatic
		/// answers into available products, insert automatic answers into answer rows, then derive
		/// linear space from facings. answerInternalId may be null, and it is passed as given to
		/// the first three. monitoringInternalId is used by the last statement alone. Every call
		/// here passes false as the second ExecuteNonQuery argument, where the delete and insert
		/// methods above pass true.
		/// </summary>
		internal void ReloadAllTemporaryProductRowAutomaticAnswers(Guid guId, int monitoringInternalId, int?  answerInternalId)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAllTmpMonitoringProductRowAutomaticAnswersStatement, false,
			                                                 new DbIntParameter("@QLinearSpace", (int) MonitoringQuestionDataType.LinearSpace),
															 new DbIntParameter("@monitoringAnswerId", answerInternalId),
															 new DbGuidParameter("@guId", guId));

			// Both @initPrd and @productList are fixed at false. This statement also needs the
			// brand hierarchy value and the current time, which the next insert does not get.
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertAllTmpMonitoringProductRowAutomaticAnswersToAvauilableProductsStatement, false,					
															  new DbGuidParameter("@guId", guId),
															  new DbBoolParamter("@initPrd", false),
															  new DbBoolParamter("@productList", false),
															  new DbIntParameter("@QText", (int) MonitoringQuestionDataType.Text),
															  new DbIntParameter("@QDecimal", (int) MonitoringQuestionDataType.Decimal),
															  new DbIntParameter("@QInteger", (int) MonitoringQuestionDataType.Integer),
															  new DbIntParameter("@QLogical", (int) MonitoringQuestionDataType.Logical),
															  new DbIntParameter("@QDate", (int) MonitoringQuestionDataType.Date),
															  new DbIntParameter("@QOneFromMany", (int) MonitoringQuestionDataType.OneFromMany),
															  new DbIntParameter("@QImage", (int) MonitoringQuestionDataType.Image),
															  new DbIntParameter("@QLinearSpace", (int) MonitoringQuestionDataType.LinearSpace),
															  new DbIntParameter("@QFacings", (int) MonitoringQuestionDataType.Facings),
															  new DbIntParameter("@QOutOfStock", (int) MonitoringQuestionDataType.OutOfStock),
															  new DbIntParameter("@QDistribution", (int) MonitoringQuestionDataType.Distribution),
															  new DbIntParameter("@QShelfLevelCompliance", (int) MonitoringQuestionDataType.ShelfLevelCompliance),
															  new DbIntParameter("@QPrice", (int) MonitoringQuestionDataType.Price),															  
															  new DbIntParameter("@monitoringAnswerId", answerInternalId),
															  new DbIntParameter("@brandHierarchyType", BrandHierarchyTypeValue),
															  new DbDateParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get())															 
															 );

			// Gets the same question-type set and @initPrd as the previous statement, but no
			// @productList, brand hierarchy or date parameters.
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertAllTmpMonitoringProductRowAutomaticAnswersStatement, false,
			                                                 new DbGuidParameter("@guId", guId),
			                                                 new DbBoolParamter("@initPrd", false),
															 new DbIntParameter("@QText", (int) MonitoringQuestionDataType.Text),
															 new DbIntParameter("@QDecimal", (int) MonitoringQuestionDataType.Decimal),
															 new DbIntParameter("@QInteger", (int) MonitoringQuestionDataType.Integer),
															 new DbIntParameter("@QLogical", (int) MonitoringQuestionDataType.Logical),
															 new DbIntParameter("@QDate", (int) MonitoringQuestionDataType.Date),
															 new DbIntParameter("@QOneFromMany", (int) MonitoringQuestionDataType.OneFromMany),
															 new DbIntParameter("@QImage", (int) MonitoringQuestionDataType.Image),
															 new DbIntParameter("@QLinearSpace", (int) MonitoringQuestionDataType.LinearSpace),
															 new DbIntParameter("@QFacings", (int) MonitoringQuestionDataType.Facings),
															 new DbIntParameter("@QOutOfStock", (int) MonitoringQuestionDataType.OutOfStock),
															 new DbIntParameter("@QDistribution", (int) MonitoringQuestionDataType.Distribution),
															 new DbIntParameter("@QShelfLevelCompliance", (int) MonitoringQuestionDataType.ShelfLevelCompliance),
															 new DbIntParameter("@QPrice", (int) MonitoringQuestionDataType.Price),															 
															 new DbIntParameter("@monitoringAnswerId", answerInternalId));
                                                             
			// Runs last, after the automatic-answer statements above. It gets the class's
			// FacingsInitializationType and the monitoring id, which the earlier statements in
			// this method do not.
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateLinearSpaceAnswerFromFacingsAutomaticAnswersFacings, false,
			                                                 new DbIntParameter("@QFacings", (int) MonitoringQuestionDataType.Facings),
			                                                 new DbIntParameter("@facingsInitializationType",
			                                                                    FacingsInitializationType),
			                                                 new DbIntParameter("@linearSpaceQuestionType",
			                                                                    (int) MonitoringQuestionDataType.LinearSpace),
			                                                 new DbIntParameter("@monitoringId", monitoringInternalId),
			                                                 new DbGuidParameter("@guId", guId));
		}

		/// <summary>
		/// Returns true at the first init question whose AnsType is Distribution or OutOfStock, and
		/// stops reading there. If there are no rows, or none matches, it returns false.
		/// </summary>
		internal bool IsDistributionOrOutOfStockInitQuestion(int monitoringId)
		{
			var result = false;

			using (var reader = GetAllInitQuestion(monitoringId))
			{
				foreach (var dr in reader)
				{
					// The nullable cast keeps a missing AnsType as null, and a null nullable enum
					// never equals either enum value, so such rows are skipped.
					var questionType = (MonitoringQuestionDataType?) dr.GetIntValue("AnsType");

					if (questionType.Equals(MonitoringQuestionDataType.Distribution) ||
					    questionType.Equals(MonitoringQuestionDataType.OutOfStock))
					{
						result = true;

						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Looks up one Facings question and one LinearSpace question that is initialised from
		/// facings. If both are found, it fills the linear-space answers of guId from the facings
		/// answers. If a type appears more than once, the last row read wins.
		/// </summary>
		internal void InitLinearFromFacingsAnswerAllTemporaryRow(Guid guId, int monitoringId)
		{
			int? facingQuestionId = default(int?);

			int? linearSpaceQuestionId = default(int?);

			DbDataReader reader;

			using (reader = DatabaseContext.Current.Database.ExecuteQuery(SelectFacingLinearSpaceInitQuestionStatement, true,
			                                                              new DbIntParameter("@mtdId", monitoringId),
			                                                              new DbIntParameter("@QFacings",
			                                                                                 (int) MonitoringQuestionDataType.Facings),
			                                                              new DbIntParameter("@FacingsInitializationType",
			                                                                                 FacingsInitializationType),
			                                                              new DbIntParameter("@QLinearSpace",
			                                                                                 (int)
			                                                                                 MonitoringQuestionDataType.LinearSpace)))
			{
				// Example: rows (QuestionId 5, AnsType Facings) and (QuestionId 8, AnsType
				// LinearSpace, InitType equal to FacingsInitializationType) call
				// InitLinearSpaceAnswersFromFacingsAnswer with linear-space id 8 and facings id 5.
				// A LinearSpace row with any other InitType is ignored.
				foreach (var dr in reader)
				{
					var questionId = dr.GetIntValue("QuestionId");

					var initType = dr.GetIntValue("InitType");

					var questionType = dr.GetIntValue("AnsType");

					// A Facings question is taken whatever its InitType is. The InitType check
					// applies to LinearSpace alone.
					if (questionType == (int) MonitoringQuestionDataType.Facings)
					{
						facingQuestionId = questionId;
					}

					if (questionType == (int) MonitoringQuestionDataType.LinearSpace &&
					    initType == FacingsInitializationType)
					{
						linearSpaceQuestionId = questionId;
					}
				}
			}
			// If either id is still null, nothing is written and the method returns quietly.
			if (facingQuestionId.HasValue && linearSpaceQuestionId.HasValue)
			{
				InitLinearSpaceAnswersFromFacingsAnswer(guId, linearSpaceQuestionId.Value, facingQuestionId.Value, monitoringId,
				                                        null);
			}
		}

		/// <summary>
		/// Makes two passes over the init questions of the monitoring. The first is called with
		/// false; the second is called with true and reads a Condition column. Each row that yields
		/// automatic-answer SQL becomes one insert into the temporary rows of
		/// monitoringAnswer.TemporaryAnswerInternalId. After both passes, calculated questions are
		/// initialised, then empty-condition questions.
		/// </summary>
		internal void InitAnswerAllTemporaryRow(IMonitoringAnswerInternal monitoringAnswer)
		{
			using (var reader = GetAllInitQuestion(monitoringAnswer.MonitoringId, false))
			{
				foreach (var dr in reader)
				{
					// A new list is made for each row because the prepare call and the common
					// parameters below both append to it. Reusing one list would repeat parameter
					// names across rows.
					var dbParameters = new List<DbParameter>();
					var questionIdRaw = dr.GetIntValue("QuestionId");
					// Reading Value throws InvalidOperationException if a row has no QuestionId.
					var questionId = questionIdRaw.Value;
					var initTypeRaw = dr.GetIntValue("InitType");
					// A null InitType becomes 0 before the cast to MonitoringStaticColumnType.
					var intType = (MonitoringStaticColumnType)(initTypeRaw ?? 0);
					var initParams		= dr.GetStringValue("InitParam", true);

					string autoAnsInit;
					string additionalJoinStatement;
					string additionalWhereStament;
					// Fills the automatic-answer expression, the join text and the where text for
					// this init type and InitParam, and may add its own parameters to
					// dbParameters.
					PrepareAdditionalStatementsAndParametersForInitialization(intType, initParams,
						monitoringAnswer, null, out autoAnsInit,
																																							
						 out additionalJoinStatement, out additionalWhereStament, dbParameters);

					// A row with no automatic-answer expression is skipped, so nothing is inserted
					// for it and any parameters the prepare call added are dropped.
					if (!string.IsNullOrEmpty(autoAnsInit))
					{
						// fill up common db parameters.
						dbParameters.Add(new DbIntParameter("@questionId", questionId));

						dbParameters.Add(new DbIntParameter("@mtdId", monitoringAnswer.MonitoringId));

						dbParameters.Add(new DbGuidParameter("@guId", monitoringAnswer.TemporaryAnswerInternalId));

						// @MtFacings is the convertor's database identifier for the Facings target
						// type, passed as a string.
						dbParameters.Add(new DbStringParameter("@MtFacings",
															   _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings), true));

						dbParameters.Add(new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text));

						dbParameters.Add(new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal));

						dbParameters.Add(new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer));

						dbParameters.Add(new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical));

						dbParameters.Add(new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date));

						dbParameters.Add(new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany));

						dbParameters.Add(new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image));

						dbParameters.Add(new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace));

						dbParameters.Add(new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock));

						dbParameters.Add(new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution));

						dbParameters.Add(new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings));

						dbParameters.Add(new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance));

						dbParameters.Add(new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price));

						// The executed SQL is InsertInitAnswersStatement followed by the template
						// with its three macros replaced. String.Replace with a null value removes
						// the macro, so a null join or where text leaves nothing in its place.
						DatabaseContext.Current.Database.ExecuteNonQuery(
						InsertInitAnswersStatement + 
							InitAnswersTmpMonitoringStatement.Replace(AutomaticAnswerInitStatementMacro, autoAnsInit)
																.Replace(AdditionalJoinStatementMacro, additionalJoinStatement)
																.Replace(AdditionalWhereStatementMacro, additionalWhereStament),
						true, dbParameters.ToArray());
					}
				}
			}

			// The second pass takes the conditional init questions. Per row it repeats the first
			// pass, but adds a join for the parent answer and the row's Condition to the where
			// text.
			using (var reader = GetAllInitQuestion(monitoringAnswer.MonitoringId, true))
			{
				foreach (var dr in reader)
				{
					var dbParameters = new List<DbParameter>();

					var questionIdRaw = dr.GetIntValue("QuestionId");
					var questionId = questionIdRaw.Value;
					var initTypeRaw = dr.GetIntValue("InitType");
					var initType = (MonitoringStaticColumnType)(initTypeRaw ?? 0);
					var initParams		= dr.GetStringValue("InitParam", true);

					string autoAnsInit;
					string additionalJoinStatement;
					string additionalWhereStament;

					PrepareAdditionalStatementsAndParametersForInitialization(initType, initParams,
						monitoringAnswer, null,

						out autoAnsInit,
					
						out additionalJoinStatement, out additionalWhereStament, dbParameters);

					// This join is added on every row of this pass, even when Condition is empty.
					additionalJoinStatement =
						additionalJoinStatement + InitAnswersTmpMonitoringRowAdditionalJoinForConditionalQuestionStatement;

					var conditionalValue = dr.GetStringValue("Condition", true);

					if (!string.IsNullOrEmpty(conditionalValue))
					{
						// %PARENT_ANSWER% in the stored condition is replaced by the template's
						// parent-answer snippet. The result is appended to the where text with no
						// separator, so the condition text must bring its own leading keyword or
						// spacing.
						conditionalValue = conditionalValue.Replace("%PARENT_ANSWER%", InitAnswersTmpMonitoringStatementParentAnswerValueSnippet);

						additionalWhereStament = additionalWhereStament + conditionalValue;
					}

					// As in the first pass, a missing automatic-answer expression skips the row,
					// together with the join and condition built for it.
					if (!string.IsNullOrEmpty(autoAnsInit))
					{
						// fill up common db parameters.
						dbParameters.Add(new DbIntParameter("@questionId", questionId));

						dbParameters.Add(new DbIntParameter("@mtdId", monitoringAnswer.MonitoringId));

						dbParameters.Add(new DbGuidParameter("@guId", monitoringAnswer.TemporaryAnswerInternalId));

						dbParameters.Add(new DbStringParameter("@MtFacings",
															   _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings), true));

						dbParameters.Add(new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text));

						dbParameters.Add(new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal));

						dbParameters.Add(new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer));

						dbParameters.Add(new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical));

						dbParameters.Add(new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date));

						dbParameters.Add(new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany));

						dbParameters.Add(new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image));

						dbParameters.Add(new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace));

						dbParameters.Add(new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock));

						dbParameters.Add(new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution));

						dbParameters.Add(new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings));

						dbParameters.Add(new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance));

						dbParameters.Add(new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price));

						// Built the same way as the first-pass insert, but with the extended join
						// and where texts of this pass.
						DatabaseContext.Current.Database.ExecuteNonQuery(
						InsertInitAnswersStatement + 
							InitAnswersTmpMonitoringStatement.Replace(AutomaticAnswerInitStatementMacro, autoAnsInit)
						                                        .Replace(AdditionalJoinStatementMacro, additionalJoinStatement)
						                                        .Replace(AdditionalWhereStatementMacro, additionalWhereStament),
						true, dbParameters.ToArray());
					}
				}
			}

			// Runs after both insert passes, then InitEmptyConditionQuestions runs last, so both
			// follow the rows inserted above.
			InitCalculatedQuestions(monitoringAnswer, null);
			InitEmptyConditionQuestions(monitoringAnswer);
		}
	}
}

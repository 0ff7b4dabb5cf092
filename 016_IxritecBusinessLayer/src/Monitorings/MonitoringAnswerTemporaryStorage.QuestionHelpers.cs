/*
 * Builds and runs the SQL used to fill and query temporary monitoring answers, always through
 * DatabaseContext.Current.Database. The two reader methods pass question data types and static
 * column types as integer parameters, so the SQL compares stored codes against parameters instead
 * of literals. InitializeQuestion and WrapStatementToBracket put an answer expression into a
 * shared macro template, and InitializeQuestion can also add a product filter. The total-space
 * helpers read one stored answer for a category, brand or codelist item. For categories and brands
 * with no direct answer, they add up the answers of the children recursively. The Check methods
 * report whether a matching answer row exists for a guid and question.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Properties;
using Ixritec.BusinessLayer.Tasks;
using ProductCategory = Ixritec.BusinessLayer.Products.ProductCategory;

namespace Ixritec.BusinessLayer.Monitorings
{
        // Внутреннее хранилище временных ответов монитортинга
	internal partial class MonitoringAnswerTemporaryStorage
	{
		/// <summary>
		/// Returns all Answers from current monitoring for specified type of group questions 
		/// </summary>
		private DbDataReader GetAllInitQuestion(int monitoringInternalId, bool? withSuperID = null)
        {
			// Starts from the unfiltered select. When withSuperID is null nothing is appended, so
			// answers with and without a super ID are both returned.
			string statement = SelectAllInitQuestionStatement;

			// True appends the "with super ID" condition and false appends the "without super ID"
			// condition. Either way it is a plain string concatenation onto the base statement.
			if (withSuperID != null)
			{
				statement += withSuperID.Value
					? OnlyInitQuestionWithSuperIDStatement
					: OnlyInitQuestionWithoutSuperIDStatement;
			}

			// Every enum member is cast to int and bound under a fixed name, so the statement text
			// must use exactly these parameter names. FacingsInitializationType is passed as it
			// stands and is not cast from an enum here.
			DbParameter[] parameters = {
							new DbIntParameter("@mtdId", monitoringInternalId),
			                              new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text),
			                              new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal), 
							new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer),
			                              new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical),
			                              new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date),
			                              new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany),
			                              new DbIntParameter("@TConstant", (int)MonitoringStaticColumnType.Constant),
							new DbIntParameter("@THistorical", (int)MonitoringStaticColumnType.HistoricalAnswer),
			                              new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
			                              new DbIntParameter("@FacingsInitializationType", FacingsInitializationType),
			                              new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
			                              new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
			                              new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
			                              new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance),
			                              new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price),
			                              new DbIntParameter("@TProductText1", (int)MonitoringStaticColumnType.ProductTReserved),
			                              new DbIntParameter("@TProductText2", (int)MonitoringStaticColumnType.ProductTReserved2),
			                              new DbIntParameter("@TProductPrice", (int)MonitoringStaticColumnType.ProductPrice),
			                              new DbIntParameter("@TProductRPrice", (int)MonitoringStaticColumnType.ProductRPrice),
			                              new DbIntParameter("@TProductDecimal1", (int)MonitoringStaticColumnType.ProductNReserved),
			                              new DbIntParameter("@TProductDecimal2", (int)MonitoringStaticColumnType.ProductNReserved2),
			                              new DbIntParameter("@TProductInteger1", (int)MonitoringStaticColumnType.ProductLReserved),
			                              new DbIntParameter("@TProductInteger2", (int)MonitoringStaticColumnType.ProductLReserved2),
			                              new DbIntParameter("@TProductCodelist1", (int)MonitoringStaticColumnType.ProductCodelist1),
			                              new DbIntParameter("@TProductCodelist2", (int)MonitoringStaticColumnType.ProductCodelist2),
			                              new DbIntParameter("@TProductCodelist3", (int)MonitoringStaticColumnType.ProductCodelist3),
			                              new DbIntParameter("@TProductCodelist4", (int)MonitoringStaticColumnType.ProductCodelist4),
			                              new DbIntParameter("@TProductCodelist5", (int)MonitoringStaticColumnType.ProductCodelist5),
			                              new DbIntParameter("@TProductCodelist6", (int)MonitoringStaticColumnType.ProductCodelist6),
			                              new DbIntParameter("@TProductCodelist7", (int)MonitoringStaticColumnType.ProductCodelist7),
			                              new DbIntParameter("@TProductCodelist8", (int)MonitoringStaticColumnType.ProductCodelist8),
			                              new DbIntParameter("@TProductCodelist9", (int)MonitoringStaticColumnType.ProductCodelist9),
			                              new DbIntParameter("@TProductCodelist10", (int)MonitoringStaticColumnType.ProductCodelist10),
			                              new DbIntParameter("@TProductCodelist11", (int)MonitoringStaticColumnType.ProductCodelist11),
			                              new DbIntParameter("@TProductCodelist12", (int)MonitoringStaticColumnType.ProductCodelist12),
			                              new DbIntParameter("@TProductGenInfo", (int)MonitoringStaticColumnType.ProductGenInfo),
			                              new DbIntParameter("@TProductAtCustomerGenInfo", (int)MonitoringStaticColumnType.ProductAtCustomerGenInfo),
			                              new DbIntParameter("@TListingMinRP", (int)MonitoringStaticColumnType.ListingMinRPrice),
			                              new DbIntParameter("@TListingMaxRP", (int)MonitoringStaticColumnType.ListingMaxRPrice),
			                              new DbIntParameter("@TListingSRP", (int)MonitoringStaticColumnType.ListingRPrice),
			                              new DbIntParameter("@TListingMustList", (int)MonitoringStaticColumnType.ListingMustList),
			                              new DbIntParameter("@TListingText1", (int)MonitoringStaticColumnType.ListingTReserved),
			                              new DbIntParameter("@TListingText2", (int)MonitoringStaticColumnType.ListingTReserved2),
			                              new DbIntParameter("@TListingDecimal1", (int)MonitoringStaticColumnType.ListingNReserved),
			                              new DbIntParameter("@TListingDecimal2", (int)MonitoringStaticColumnType.ListingNReserved2),
			                              new DbIntParameter("@TListingInteger1", (int)MonitoringStaticColumnType.ListingLReserved),
			                              new DbIntParameter("@TListingInteger2", (int)MonitoringStaticColumnType.ListingLReserved2)
			                              };
			// The reader is returned straight to the caller. The second argument is true here, as
			// in every other call in this file.
			return DatabaseContext.Current.Database.ExecuteQuery(statement, true, parameters);
		}

		/// <summary>
		/// Returns all calculated questions from current monitoring
		/// </summary>
		private DbDataReader GetAllCalculatedQuestion(int monitoringInternalId)
		{

			// The calculated-question statement needs only the monitoring id, the Decimal data
			// type and the Calculated column type.
			DbParameter[] parameters = {
									new DbIntParameter("@mtdId", monitoringInternalId), 
									new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal),
			                              new DbIntParameter("@TCalculated", (int)MonitoringStaticColumnType.Calculated)
			                              };
			return DatabaseContext.Current.Database.ExecuteQuery(SelectAllCalculatedQuestionStatement, true, parameters);
		}

		// Общий для всех вызовов метод инициализации монитоинговых ответов
		// На вход получает подставляемое в первый подзапрос вычисление
		// На выходе оборачивает подставляемое вычисление в общий запрос
		private InitializationQuestionData InitializeQuestion(string answerStatement, int? productId)
		{
			// Stays empty when there is no product filter, so the caller adds no extra condition.
			string afterAQuestionWhere = String.Empty;
			List<DbParameter> additionalParams = new List<DbParameter>();

			// String.Replace swaps every occurrence of AnswerMacro, so the template may use the
			// macro more than once.
			string statement = InitAnswersTmpMonitoringRowWithAnswerMacroStatement.Replace(AnswerMacro, answerStatement);

			//adding variable product filtration
			if (productId != null)
			{
				// The @productId parameter and the condition that uses it are added together. This
				// keeps the condition from ever being sent without a value to bind.
				additionalParams.Add(new DbIntParameter("@productId", productId.Value));
				afterAQuestionWhere = InitAnswersTmpMonitoringRowConditionForProductStatement;
			}
			// The product condition is returned apart from the statement, not inside it, so the
			// caller decides where to attach it.
			return new InitializationQuestionData(statement, afterAQuestionWhere, additionalParams);
		}

		/// <summary>
		/// return select with select macro (macro for answer statemetn)
		/// </summary>
		private string WrapStatementToBracket(string answerStatement)
		{
			// Performs the same macro substitution as InitializeQuestion, but adds no product
			// filter and no parameters.
			return InitAnswersTmpMonitoringRowWithAnswerMacroStatement.Replace(AnswerMacro, answerStatement);
		}


		/// <summary>
		/// Get total space of categories chain over descendants
		/// </summary>
		private decimal? GetTotalSpaceOnCategory(ProductCategory category, Guid guId, int totalSpaceQuestionId)
		{
			// Reads the total-space answer stored directly on this category for the given guid and
			// question.
			decimal? answer = DatabaseContext.Current.Database.ExecuteScalar<decimal?>(GetTotalSpaceAnswerOnCategoryStatement, true,
				new DbGuidParameter("guId", guId),
				new DbIntParameter("categoryId", category.ProductCategoryInternalId),
				new DbIntParameter("totalSpaceQuestionId", totalSpaceQuestionId));

			// The children are visited only when the category has no direct answer, so a direct
			// answer always wins over the sum of its descendants.
			if (answer == null)
			{
				// Children are loaded before they are enumerated, and each recursive call loads
				// its own children again in the same way.
				category.Children.LoadItems();
				foreach (ProductCategory childrenCategory in category.Children)
				{
					decimal? childrenAnswer = GetTotalSpaceOnCategory(childrenCategory, guId, totalSpaceQuestionId);
					if (childrenAnswer != null)
					{
						// Children that return null are skipped. For example, children giving 3,
						// null and 5 produce 8, while all-null children leave the answer null.
						answer = answer == null ? childrenAnswer : answer + childrenAnswer;
					}
				}
			}

			// A zero is turned into null, so callers cannot tell "zero" apart from "no answer". A
			// direct answer of 0 is not null at the check above, so the children are never read
			// and the result is null. A child total of 0 also comes back as null and is then left
			// out of the parent's sum.
			answer = answer == 0 ? null : answer;

			return answer;

		}

		/// <summary>
		/// Works the same way as GetTotalSpaceOnCategory, but the query is keyed on both the brand
		/// and its brand hierarchy id, and the recursion follows the brand's Childrend collection.
		/// </summary>
		private decimal? GetTotalSpaceOnBrand(ProductBrand brand, Guid guId, int totalSpaceQuestionId)
		{
			decimal? answer = DatabaseContext.Current.Database.ExecuteScalar<decimal?>(
				GetTotalSpaceAnswerOnBrandStatement, true,
				new DbGuidParameter("guId", guId),
				new DbIntParameter("brandId", brand.ProductBrandInternalId),
				new DbIntParameter("brandHierarchyId", brand.BrandHierarchyInternalId),
				new DbIntParameter("totalSpaceQuestionId", totalSpaceQuestionId));

			if (answer == null)
			{
				// The collection is loaded before it is enumerated, as in the category version.
				brand.Childrend.LoadItems();
				foreach (ProductBrand childrenBrand in brand.Childrend)
				{
					decimal? childrenAnswer = GetTotalSpaceOnBrand(childrenBrand, guId, totalSpaceQuestionId);
					if (childrenAnswer != null)
					{
						answer = answer == null ? childrenAnswer : answer + childrenAnswer;
					}
				}
			}

			answer = answer == 0 ? null : answer;

			return answer;
		}


		/// <summary>
		/// Codelist items have no recursion: only the answer stored on this exact codelist and item
		/// is used.
		/// </summary>
		private decimal? GetTotalSpaceOnCodelist(CodelistItem codelistItem, Guid guId, int totalSpaceQuestionId)
		{
			decimal? answer = DatabaseContext.Current.Database.ExecuteScalar<decimal?>(GetTotalSpaceAnswerOnCodelistStatement, true,
				new DbGuidParameter("guId", guId),
				new DbIntParameter("codelistInternalId", codelistItem.CodelistInternalId),
				new DbIntParameter("codelistItemInternalId", codelistItem.CodelistItemInternalId),
				new DbIntParameter("totalSpaceQuestionId", totalSpaceQuestionId));

			// The same zero-to-null rule as in the category and brand helpers.
			answer = answer == 0 ? null : answer;

			return answer;
		}


       // Метод расчета линейного пространства на основании фейсингов
        private void InitLinearSpaceAnswersFromFacingsAnswer(Guid guId, int linearSpaceQuestionId, int facingsQuestionId, int monitoringId, int? productId = null)
        {
			// очистка строк соответствующих выбранному guid-у и вопросу линейного пространства от ответов
			DatabaseContext.Current.Database.ExecuteNonQuery(
				InitUpdateAllLinearSpaceAnswersTmpMonitoringRowFromFacings.Replace(LinearSpaceAnswerProductMacro,
					"TemporaryMonitoringAnswerRows.ProductId").Replace(AdditionalWhereStatementMacro,
					productId != null ? ProductConditionForAnswersTmpMonitoringRowStatement : String.Empty), true,
				new DbGuidParameter("@guId", guId), new DbIntParameter("@productId", productId),
				new DbIntParameter("@facingsQuestionId", facingsQuestionId),
				new DbIntParameter("@linearSpaceQuestionId", linearSpaceQuestionId));

			// вставка Ответов с подстановкой расчета линейного пространтсва из суммы Фейсингов и из Ответов
			DatabaseContext.Current.Database.ExecuteNonQuery(
				                InsertInitAnswersStatement +
				                InitAnswersTmpMonitoringStatement.Replace(AutomaticAnswerInitStatementMacro,
					                LinearSpaceAnswerFromTmpMonitoringRowFacing.Replace(LinearSpaceAnswerProductMacro,
						                "TemporaryMonitoringAvailableProducts.ProductId"))
				                .Replace(AdditionalJoinStatementMacro, String.Empty)
				                .Replace(AdditionalWhereStatementMacro,
					                productId != null ? InitAnswersTmpMonitoringRowConditionForProductStatement : String.Empty),
			                true,
			                new DbGuidParameter("@guId", guId), new DbIntParameter("@facingsQuestionId", facingsQuestionId),
			                new DbIntParameter("@mtdId", monitoringId), new DbIntParameter("@questionId", linearSpaceQuestionId),

			                new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings), true),

                            new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text),
			                new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal), new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer), 
                            new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical),  new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date),
			                new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany), new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image),

			                new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace), new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
			                new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
			                new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance),
			                new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price),
			                new DbIntParameter("@productId", productId),

			new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings));


		}

        /// <summary>
        /// Returns true when the temporary category answer rows already hold a row for this guid,
        /// question and category.
        /// </summary>
        private bool CheckIfCategoryAnswerRowExists(Guid guid, int questionId, int categoryId)
        {
            bool exists;
            // The using block disposes the row once it has been read. The result is copied into
            // exists before disposal, and no column of the row is ever read.
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckCategoryInTemporaryMonitoringCategoryAnswerRowsStatement, true, new DbGuidParameter("@guId", guid), new DbIntParameter("@questionId", questionId), new DbIntParameter("@categoryId", categoryId)))
            {
                exists = row != null; //есть одна подходящая. Если нет, то dr == null
            }
            return exists;
        }

        /// <summary>
        /// Works like the category check, but a brand row matches only with both the brand id and
        /// the brand hierarchy id, so the same brand in another hierarchy is not counted.
        /// </summary>
        private bool CheckIfBrandAnswerRowExists(Guid guid, int questionId, int brandId, int brandHierarchyId)
        {
            bool exists;
            // Parameters are bound by name, so their order in this call does not have to match
            // their order in the statement.
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckBrandInTemporaryMonitoringBrandAnswerRowsStatement, true, new DbGuidParameter("@guId", guid), new DbIntParameter("@questionId", questionId), new DbIntParameter("@hierarchyId", brandHierarchyId), new DbIntParameter("@brandId", brandId)))
            {
                exists = row != null; //есть одна подходящая. Если нет, то dr == null
            }
            return exists;
        }

        /// <summary>
        /// Matches a classification answer row by codelist id and codelist key, together with the
        /// guid and question.
        /// </summary>
        private bool CheckIfCodelistAnswerRowExists(Guid guid, int questionId, int codelistId, int codelistKey)
        {
            bool exists;
            // Disposal works as in the other checks: the row is only tested for null and then
            // disposed.
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckCodelistInTemporaryMonitoringClassificationAnswerRowsStatement, true, new DbGuidParameter("@guId", guid), new DbIntParameter("@questionId", questionId), new DbIntParameter("@codelistId", codelistId), new DbIntParameter("@codelistKey", codelistKey)))
            {
                exists = row != null; //есть одна подходящая. Если нет, то dr == null
            }
            return exists;
        }
	}
}

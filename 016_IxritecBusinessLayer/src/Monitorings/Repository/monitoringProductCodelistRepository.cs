/*
 * Reads and writes monitoring answers for product codelist items through a
 * HistoricalMonitoringAnswerStorageProxy passed into every method, and builds an SQL condition
 * that keeps only codelist items used by at least one potential monitoring product. The getters
 * read the manual answer first and fall back to the automatic answer stored from digital
 * merchandising. The setters write the manual answer and then ask the proxy to recalculate the
 * codelist's share of shelf. The class keeps no state of its own, so instances can be created
 * freely.
 */
namespace Ixritec.BusinessLayer.Monitorings.Repository
{
	using Ixritec.BusinessLayer.Codelists;
	using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
	using Ixritec.BusinessLayer.Products;
	using System;
	using System.Collections.Generic;
	using Ixritec.BusinessLayer.Infrastructure;
	using Ixritec.BusinessLayer.Infrastructure.Database;

	/// <summary>
	/// The Monitoring Product Codelist repository class is used in Monitoring data access layer.
	/// </summary>
	internal class MonitoringProductCodelistRepository
	{
		/// <summary>
		/// An EXISTS subquery: it matches a ConditionCodelist row to the outer Codelist row by
		/// CL_ID and CL_Key, then requires a product from the inserted data source whose codelist
		/// column holds that key. The CASE picks the product column by codelist id, so codelist 3
		/// is compared with Product.PRD_CL3. For a CL_ID outside the twelve listed, the CASE yields
		/// null, the comparison is never true and the row is dropped. The enum values are
		/// interpolated once, when the static field is initialized.
		/// </summary>
		internal static readonly string OnlyCodelistContainingPotentialMonitoringProducts = " exists (select 1\r\n                             from Codelist as ConditionCodelist\r\n                             where ConditionCodelist.CL_ID = Codelist.CL_ID \r\n" +
		   $"                               and ConditionCodelist.CL_Key = Codelist.CL_Key\r\n" +
		   $"                               and exists (select 1 from %PRODUCT_CONDITION%\r\n" +
		   $"                                                   where Codelist.CL_Key = (case(Codelist.CL_ID)\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist1} then Product.PRD_CL1\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist2} then Product.PRD_CL2\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist3} then Product.PRD_CL3\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist4} then Product.PRD_CL4\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist5} then Product.PRD_CL5\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist6} then Product.PRD_CL6\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist7} then Product.PRD_CL7\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist8} then Product.PRD_CL8\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist9} then Product.PRD_CL9\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist10} then Product.PRD_CL10\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist11} then Product.PRD_CL11\r\n" +
		   $"                                                                                  when {(int)CodelistItemId.ProductCodelist12} then Product.PRD_CL12\r\n" +
		   $"                                                                             end)\r\n                                          ))";

		/// <summary>
		/// Placeholder for the product data source and its condition; the template puts its own
		/// where clause straight after the inserted text.
		/// </summary>
		internal const string ProductConditionMacro = "%PRODUCT_CONDITION%";
		/// <summary>
		/// Placeholder for the caller's codelist table alias.
		/// </summary>
		internal const string CodelistTableAliasMacro = "%CODELIST_TABLE%";

		/// <summary>
		/// Returns answer for the Codelist item and Shelf Share Monitoring Category Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="codelistInternalId"></param>
		/// <param name="codelistItemInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal decimal? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int codelistInternalId, int codelistItemInternalId,
			ShareOfShelfMonitoringCategoryQuestion question)
		{
			// The manual answer is read first, so when it is present it always takes precedence
			// over an automatic one.
			var answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCodelistAnswerFromDb(codelistInternalId, codelistItemInternalId, question.MonitoringCategoryQuestionInternalId));

			// Only when the manual answer converts to null is a second read made, this time for
			// the automatic answer stored from digital merchandising.
			if (answer == null)
				answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCodelistAutomaticAnswerFromDb(codelistInternalId, codelistItemInternalId, question.MonitoringCategoryQuestionInternalId));
			// Null here means neither the manual nor the automatic answer converted to a value.
			return answer;
		}

		/// <summary>
		/// Returns answer for the Codelist Item and Linear Space Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="codelistInternalId"></param>
		/// <param name="codelistItemInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal decimal? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int codelistInternalId, int codelistItemInternalId, LinearSpaceMonitoringQuestion question)
		{
			// The same manual-then-automatic lookup as the share of shelf variant, keyed by the
			// question's MonitoringQuestionInternalId instead of its category question id.
			var answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCodelistAnswerFromDb(codelistInternalId, codelistItemInternalId, question.MonitoringQuestionInternalId));
			// Falls back to the automatic answer when the manual one is null.
			if (answer == null)
				answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCodelistAutomaticAnswerFromDb(codelistInternalId, codelistItemInternalId, question.MonitoringQuestionInternalId));
			// Converted by the linear space question, so the result is a decimal.
			return answer;
		}

		/// <summary>
		/// Returns answer for the Codelist Item and Facings Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="codelistInternalId"></param>
		/// <param name="codelistItemInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal int? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int codelistInternalId, int codelistItemInternalId, FacingsMonitoringQuestion question)
		{
			// The same lookup for facings, where the question converts the stored string to an
			// int.
			var answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCodelistAnswerFromDb(codelistInternalId, codelistItemInternalId, question.MonitoringQuestionInternalId));
			// Automatic answer fallback, as for the other question types.
			if (answer == null)
				answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCodelistAutomaticAnswerFromDb(codelistInternalId, codelistItemInternalId, question.MonitoringQuestionInternalId));
			// Null when neither stored answer yields a number.
			return answer;
		}

		/// <summary>
		/// Sets answer for the Managing Competition Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="codelistItem"> </param>
		/// <param name="question"></param>
		/// <param name="answer"></param>
		/// <returns></returns>
		internal void SetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, CodelistItem codelistItem, LinearSpaceMonitoringQuestion question, decimal? answer)
		{
			// The answer is converted to its stored string by the question before it is written
			// under the item's codelist and item ids.
			monitoringAnswerStorageProxy.UpdateProductCodelistAnswer(codelistItem.CodelistInternalId, codelistItem.CodelistItemInternalId, question.MonitoringQuestionInternalId, question.AnswerToString(answer));
			// The share of shelf depends on this answer, so after each write the codelist item is
			// flagged for recalculation.
			monitoringAnswerStorageProxy.UpdateRecalculateCodelistShareOfShelf(codelistItem);
		}

		/// <summary>
		/// Sets answer for the Managing Competition Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="codelistItem"> </param>
		/// <param name="question"></param>
		/// <param name="answer"></param>
		/// <returns></returns>
		internal void SetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, CodelistItem codelistItem, FacingsMonitoringQuestion question, int? answer)
		{
			// Stores the facings answer as a string, keyed the same way as linear space answers.
			monitoringAnswerStorageProxy.UpdateProductCodelistAnswer(codelistItem.CodelistInternalId, codelistItem.CodelistItemInternalId, question.MonitoringQuestionInternalId, question.AnswerToString(answer));
			// Flags the share of shelf for recalculation after the facings write, as after the
			// linear space write.
			monitoringAnswerStorageProxy.UpdateRecalculateCodelistShareOfShelf(codelistItem);
		}

		/// <summary>
		/// Delegates the count of products under the codelist item to the proxy.
		/// </summary>
		internal int GetProductCountOfSubtree(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, CodelistItem codelistItem)
		{
			// The count is computed by the proxy; this method adds no filtering of its own.
			return monitoringAnswerStorageProxy.GetProductCountOfSubtree(codelistItem);
		}

		/// <summary>
		/// Sets Answer for the Codelist Item.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="codelistInternalId"></param>
		/// <param name="codelistItemInternalId"></param>
		/// <param name="question"></param>
		/// <param name="answer"> </param>
		internal void SetAnswerFromDigitalMerchandising(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy,
			int codelistInternalId, int codelistItemInternalId, ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
		{
			// Writes only the automatic answer and, unlike SetAnswer, does not flag a share of
			// shelf recalculation.
			monitoringAnswerStorageProxy.UpdateProductCodelistAutomaticAnswer(codelistInternalId, codelistItemInternalId, question.MonitoringCategoryQuestionInternalId, question.AnswerToString(answer));
		}

		/// <summary>
		/// Returns answer for the Codelist Item from Digital Merchandising.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="codelistInternalId"></param>
		/// <param name="codelistItemInternalId"></param>
		/// <param name="question"></param>
		/// <returns>Answer.</returns>
		internal decimal? GetAnswerFromDigitalMerchandising(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy,
			int codelistInternalId, int codelistItemInternalId, ShareOfShelfMonitoringCategoryQuestion question)
		{
			// Reads only the automatic answer and ignores any manual one, unlike GetAnswer.
			return question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCodelistAutomaticAnswerFromDb(codelistInternalId, codelistItemInternalId, question.MonitoringCategoryQuestionInternalId));
		}

		/// <summary>
		/// Returns the condition text for a codelist query and hands back through dbParameters the
		/// parameters that the inserted product condition needs.
		/// </summary>
		internal string GetCodelistsWithPotentialMonitoringProductsConditionStatementWithParameters(Flags monitoringFlags,
			out List<DbParameter> dbParameters, string codelistTableAlias)
		{
			// A new product repository supplies the product source and filter for the given flags.
			var productRepository = new MonitoringProductCollectionRepository();
			// The FROM source comes first; the filter text is appended to it next, so this order
			// must be kept.
			var dataSourceSql = productRepository.GetDataSource(monitoringFlags);
			// withInitMonitoringProduct keeps the answer's initial products whatever the type filters. The template appends its CASE
			// comparison directly after it.
			dataSourceSql += productRepository.SetDefaultConditionStatement(monitoringFlags, out var parameters, withInitMonitoringProduct: true);
			// The combined product source and condition replace the product macro in the template.
			var statement = OnlyCodelistContainingPotentialMonitoringProducts.Replace(ProductConditionMacro, dataSourceSql).Replace(CodelistTableAliasMacro, codelistTableAlias);
			// The parameter list is built from those of the product condition alone; the codelist
			// template has no parameters of its own, so no date parameter is added here.
			var dbParameterList = new List<DbParameter>(parameters);
			dbParameters = dbParameterList;
			// The caller must add the returned parameters to its command together with the
			// statement.
			return statement;
		}
	}
}

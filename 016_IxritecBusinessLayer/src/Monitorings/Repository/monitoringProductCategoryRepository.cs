namespace Ixritec.BusinessLayer.Monitorings.Repository
{
	using Ixritec.BusinessLayer.Codelists;
	using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
	using Ixritec.BusinessLayer.Products;
	using Ixritec.BusinessLayer.Infrastructure.Database;

    using System;
    using System.Collections.Generic;

	/// <summary>
	/// The Monitoring Product Category repository class is used in Monitoring data access layer.
	/// </summary>
	internal class MonitoringProductCategoryRepository
	{
		/// <summary>
		/// Cache - user actions loaded from DB.
		/// </summary>
		private readonly Dictionary<int, CodelistItem> _userActions;

		/// <summary>
		/// Constructor
		/// </summary>
		internal MonitoringProductCategoryRepository()
		{
			// The cache is empty at construction and lives as long as this instance. It is filled
			// lazily by GetUserAction and kept current by SetUserAction.
			_userActions = new Dictionary<int, CodelistItem>();
		}

		/// <summary>
		/// Returns answer for the Product Category from Digital Merchandising.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <returns>Answer.</returns>
		internal decimal? GetAnswerFromDigitalMerchandising(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy,
			int productCategoryInternalId, ShareOfShelfMonitoringCategoryQuestion question)
		{
			// Reads only the automatic slot for the category, with no manual fallback.
			return question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCategoryAutomaticAnswerFromDb(productCategoryInternalId, question.MonitoringCategoryQuestionInternalId));
		}

		/// <summary>
		/// Returns answer for the Product Category and Shelf Share Monitoring Category Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal decimal? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, ShareOfShelfMonitoringCategoryQuestion question)
		{
			// A manual category answer takes priority. The automatic answer is used only when the
			// manual one parses to null.
			decimal? answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCategoryAnswerFromDb(productCategoryInternalId, question.MonitoringCategoryQuestionInternalId));
			if (answer == null)
				answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCategoryAutomaticAnswerFromDb(productCategoryInternalId, question.MonitoringCategoryQuestionInternalId));
			return answer;
		}

		/// <summary>
		/// Returns answer for the Product Category and Linear Space Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal decimal? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, LinearSpaceMonitoringQuestion question)
		{
			// Linear space answer: manual first, automatic as the fallback.
			decimal? answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCategoryAnswerFromDb(productCategoryInternalId, question.MonitoringQuestionInternalId));
			if (answer == null)
				answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCategoryAutomaticAnswerFromDb(productCategoryInternalId, question.MonitoringQuestionInternalId));
			return answer;
		}

		/// <summary>
		/// Returns answer for the Product Category and Facings Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal int? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, FacingsMonitoringQuestion question)
		{
			// Facings answer as an integer: manual first, automatic as the fallback.
			int? answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCategoryAnswerFromDb(productCategoryInternalId, question.MonitoringQuestionInternalId));
			if (answer == null)
				answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductCategoryAutomaticAnswerFromDb(productCategoryInternalId, question.MonitoringQuestionInternalId));
			return answer;
		}

		/// <summary>
		/// Returns answer for the Product Category and Distribution Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal decimal? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, DistributionMonitoringQuestion question)
		{
			// Distribution has only an automatic category answer, parsed by the category-specific
			// converter. It never reads a manual value.
			return question.StringToCategoryAnswer(monitoringAnswerStorageProxy.GetProductCategoryAutomaticAnswerFromDb(productCategoryInternalId, question.MonitoringQuestionInternalId));
		}

		/// <summary>
		/// Returns answer for the Product Category and Out Of Stock Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal decimal? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, OutOfStockMonitoringQuestion question)
		{
			// Out of stock follows the same rule as distribution: only the automatic category
			// value is read, through StringToCategoryAnswer.
			return question.StringToCategoryAnswer(monitoringAnswerStorageProxy.GetProductCategoryAutomaticAnswerFromDb(productCategoryInternalId, question.MonitoringQuestionInternalId));
		}

		/// <summary>
		/// Sets answer for the Managing Competition Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategory"> </param>
		/// <param name="question"></param>
		/// <param name="answer"></param>
		/// <returns></returns>
		internal void SetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, ProductCategory productCategory, LinearSpaceMonitoringQuestion question, decimal? answer)
		{
			// The answer is stored first, then the category's share of shelf is marked for
			// recalculation.
			monitoringAnswerStorageProxy.UpdateProductCategoryAnswer(productCategory.ProductCategoryInternalId, question.MonitoringQuestionInternalId, question.AnswerToString(answer));
			// Linear space changes alter the category share, so the recalculation flag is set on
			// every manual write.
			monitoringAnswerStorageProxy.UpdateRecalculateCategoryShareOfShelf(productCategory, true);
		}

		/// <summary>
		/// Sets answer for the Managing Competition Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategory"> </param>
		/// <param name="question"></param>
		/// <param name="answer"></param>
		/// <returns></returns>
		internal void SetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, ProductCategory productCategory, FacingsMonitoringQuestion question, int? answer)
		{
			// Facings are stored, then the category share is flagged for recalculation, in the
			// same order as for linear space.
			monitoringAnswerStorageProxy.UpdateProductCategoryAnswer(productCategory.ProductCategoryInternalId, question.MonitoringQuestionInternalId, question.AnswerToString(answer));
			monitoringAnswerStorageProxy.UpdateRecalculateCategoryShareOfShelf(productCategory, true);
		}

		/// <summary>
		/// Sets answer for the Product Category.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <param name="answer"></param>
		/// <returns></returns>
		internal void SetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
		{
			// A shelf-share answer is itself a share, so it is written directly and triggers no
			// recalculation.
			monitoringAnswerStorageProxy.UpdateProductCategoryAnswer(productCategoryInternalId, question.MonitoringCategoryQuestionInternalId, question.AnswerToString(answer));
		}

		/// <summary>
		/// Sets Answer for the Product Category.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <param name="answer"> </param>
		internal void SetAnswerFromDigitalMerchandising(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy,
			int productCategoryInternalId, ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
		{
			// Writes only the automatic slot. The manual category answer stays as it is.
			monitoringAnswerStorageProxy.UpdateProductCategoryAutomaticAnswer(productCategoryInternalId, question.MonitoringCategoryQuestionInternalId, question.AnswerToString(answer));
		}

		/// <summary>
		/// Returns User Action for the Product Category and Shelf Share Monitoring Category Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal CodelistItem GetUserAction(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy,
			int productCategoryInternalId, ShareOfShelfMonitoringCategoryQuestion question)
		{
			// The cache key is the question id alone, so the category id is only used on the first
			// load for that question. A cached null is also a hit and prevents another database
			// read.
			if (!_userActions.ContainsKey(question.MonitoringCategoryQuestionInternalId))
			{
				int? userActionInternalId = monitoringAnswerStorageProxy.GetProductCategoryUserActionFromDb(productCategoryInternalId, question.MonitoringCategoryQuestionInternalId);
				// A null id from the database maps to a null action. Otherwise the id is resolved
				// in the shelf-share user action codelist.
				CodelistItem userAction = userActionInternalId == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringShareOfShelfCategoryQuestionUserAction, userActionInternalId.Value);
				// The slot is added even when the action is null, so the next lookup for this
				// question returns null from the cache.
				_userActions.Add(question.MonitoringCategoryQuestionInternalId, userAction);
			}
			return _userActions[question.MonitoringCategoryQuestionInternalId];
		}

		/// <summary>
		/// Returns User Action for the Product Category and Distribution Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal CodelistItem GetUserAction(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, DistributionMonitoringQuestion question)
		{
			// Distribution actions are not cached. Each call reads the database and resolves the
			// id in the distribution action codelist.
			int? userActionInternalId = monitoringAnswerStorageProxy.GetProductCategoryUserActionFromDb(productCategoryInternalId, question.MonitoringQuestionInternalId);
			return userActionInternalId == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringDistributionQuestionUserAction, userActionInternalId.Value);
		}

		/// <summary>
		/// Returns User Action for the Product Category and Out Of Stock Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal CodelistItem GetUserAction(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, OutOfStockMonitoringQuestion question)
		{
			// Out of stock actions are read on every call and resolved in the out-of-stock action
			// codelist. They are never cached.
			int? userActionInternalId = monitoringAnswerStorageProxy.GetProductCategoryUserActionFromDb(productCategoryInternalId, question.MonitoringQuestionInternalId);
			return userActionInternalId == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringOutOfStockQuestionUserAction, userActionInternalId.Value);
		}

		/// <summary>
		/// Sets User Action for the Product Category and Shelf Share Monitoring Category Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <param name="userAction"></param>
		internal void SetUserAction(EditableMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, ShareOfShelfMonitoringCategoryQuestion question, CodelistItem userAction)
		{
			// A null action is stored as a null id, which clears the stored action.
			int? userActionInternalId = userAction == null ? null : (int?)userAction.CodelistItemInternalId;
			// The database write happens before the cache is updated. If the write throws, the
			// cached value stays as it was.
			monitoringAnswerStorageProxy.UpdateProductCategoryUserAction(productCategoryInternalId, question.MonitoringCategoryQuestionInternalId, userActionInternalId);
			// Adds or overwrites the cache entry so the next GetUserAction returns this action
			// without reading the database.
			if (!_userActions.ContainsKey(question.MonitoringCategoryQuestionInternalId))
				_userActions.Add(question.MonitoringCategoryQuestionInternalId, userAction);
			else
				_userActions[question.MonitoringCategoryQuestionInternalId] = userAction;
		}

		/// <summary>
		/// Sets User Action for the Product Category and Distribution Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <param name="userAction"></param>
		internal void SetUserAction(EditableMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, DistributionMonitoringQuestion question, CodelistItem userAction)
		{
			// Only the database is written. Distribution actions have no cache to keep in step.
			int? userActionInternalId = userAction == null ? null : (int?)userAction.CodelistItemInternalId;
			monitoringAnswerStorageProxy.UpdateProductCategoryUserAction(productCategoryInternalId, question.MonitoringQuestionInternalId, userActionInternalId);
		}

		/// <summary>
		/// Sets User Action for the Product Category and Out Of Stock Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productCategoryInternalId"></param>
		/// <param name="question"></param>
		/// <param name="userAction"></param>
		internal void SetUserAction(EditableMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productCategoryInternalId, OutOfStockMonitoringQuestion question, CodelistItem userAction)
		{
			// Only the database is written, because out-of-stock actions are not cached.
			int? userActionInternalId = userAction == null ? null : (int?)userAction.CodelistItemInternalId;
			monitoringAnswerStorageProxy.UpdateProductCategoryUserAction(productCategoryInternalId, question.MonitoringQuestionInternalId, userActionInternalId);
		}

		/// <summary>
		/// Counts the products in the category subtree; the counting is done by the storage proxy.
		/// </summary>
		internal int GetProductCountOfSubtree(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, ProductCategory productCategory)
		{
			return monitoringAnswerStorageProxy.GetProductCountOfSubtree(productCategory);
		}

		/// <summary>
		/// Same count, narrowed by the storage proxy to products answered or not answered for the
		/// given question.
		/// </summary>
		internal int GetProductCountOfSubtree(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, ProductCategory productCategory, bool isAnswered, MonitoringQuestion monitoringQuestion)
		{
			return monitoringAnswerStorageProxy.GetProductCountOfSubtree(productCategory, isAnswered, monitoringQuestion);
		}

		/// <summary>
		/// Passes through to the storage proxy, which sums boolean answers for the category. The
		/// preferred answer type chooses between manual and automatic values. The result is
		/// nullable, so no sum may be returned as null, not zero.
		/// </summary>
		internal int? GetBoolAnswerSum(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy,
			ProductCategory productCategory, MonitoringQuestion monitoringQuestion, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool answer)
		{
			return monitoringAnswerStorageProxy.GetBoolAnswerSum(productCategory, monitoringQuestion, preferedMonitoringAnswerType, answer);
		}

		/// <summary>
		/// Integer-answer version of the sum. The result is nullable, as above.
		/// </summary>
		internal int? GetIntAnswerSum(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy,
			ProductCategory productCategory, MonitoringQuestion monitoringQuestion, PreferedMonitoringAnswerType preferedMonitoringAnswerType)
		{
			return monitoringAnswerStorageProxy.GetIntAnswerSum(productCategory, monitoringQuestion, preferedMonitoringAnswerType);
		}
	}
}

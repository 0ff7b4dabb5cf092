namespace Ixritec.BusinessLayer.Monitorings.Repository
{
	using Ixritec.BusinessLayer.Codelists;
	using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
	using Ixritec.BusinessLayer.Products;
	using Ixritec.BusinessLayer.Infrastructure.Database;

    using System;
	using System.Collections.Generic;
	using Ixritec.BusinessLayer.Infrastructure;

	/// <summary>
	/// The Monitoring Product Brand repository class is used in Monitoring data access layer.
	/// </summary>
	internal class MonitoringProductBrandRepository
	{
		/// <summary>
		/// SQL fragment that keeps a brand row only if the brand's node or a node below it has at
		/// least one product link valid on the parameter date, and that product passes the product
		/// condition put in for the macro. The subtree test is a prefix match on HIN_IDPath within
		/// the same hierarchy (HIE_ID). A null valid-from or valid-till date counts as open on that
		/// side. The outer query must expose the brand table as Brands and the product source as
		/// Product, because both names are used here literally.
		/// </summary>
		internal const string OnlyBrandContainingPotentialMonitoringProducts = " exists (select 1\r\n                             from BrandsHierarchyNode as ConditionBrand\r\n                             where ConditionBrand.HIE_ID = Brands.HIE_ID \r\n                               and ConditionBrand.HIN_IDPath like Brands.HIN_IDPath || '%'                            \r\n                               and exists (select 1  from Prod2Hierarchy as ProductBrand\r\n                                            where ProductBrand.HIE_ID = ConditionBrand.HIE_ID \r\n                                          and ProductBrand.HIN_ID = ConditionBrand.HIN_ID\r\n                                          and (date(ProductBrand.P2H_VALIDFROM) <= date(@conditionCurrentDateTimeBrand) or ProductBrand.P2H_VALIDFROM is Null) \r\n                                          and (date(ProductBrand.P2H_VALIDTILL) >= date(@conditionCurrentDateTimeBrand) or ProductBrand.P2H_VALIDTILL is Null)                                          \r\n                                          and exists (select 1 from %PRODUCT_CONDITION%\r\n                                                       where Product.PRD_ID = ProductBrand.PRD_ID)\r\n                                          )\r\n      )";

		/// <summary>
		/// Placeholder inside the brand condition text. It is replaced by a FROM source plus WHERE
		/// clause built for the products.
		/// </summary>
		internal const string ProductConditionMacro = "%PRODUCT_CONDITION%";
		/// <summary>
		/// Placeholder that the brand condition method replaces with the caller's table alias.
		/// </summary>
		internal const string BrandTableAliasMacro = "%BRAND_TABLE%";

		/// <summary>
		/// Returns answer for the Product Brand and Shelf Share Monitoring Category Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productBrandInternalId"></param>
		/// <param name="productBrandHierarchyInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal decimal? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productBrandInternalId, int productBrandHierarchyInternalId,
			ShareOfShelfMonitoringCategoryQuestion question)
		{
			// The manual answer is read first. The automatic answer is only a fallback, so a
			// manual value always takes priority, even when both are stored.
			var answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductBrandAnswerFromDb(productBrandInternalId, productBrandHierarchyInternalId, question.MonitoringCategoryQuestionInternalId));

			// A null here means no usable manual answer was parsed. Only in that case is the
			// automatic answer read.
			if (answer == null)
				answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductBrandAutomaticAnswerFromDb(productBrandInternalId, productBrandHierarchyInternalId, question.MonitoringCategoryQuestionInternalId));
			return answer;
		}

		/// <summary>
		/// Returns answer for the Product Brand and Linear Space Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productBrandInternalId"></param>
		/// <param name="productBrandHierarchyInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal decimal? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productBrandInternalId, int productBrandHierarchyInternalId, LinearSpaceMonitoringQuestion question)
		{
			// The manual answer takes priority over the automatic one, the same as for shelf
			// share, but it is keyed by the linear space question id.
			var answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductBrandAnswerFromDb(productBrandInternalId, productBrandHierarchyInternalId, question.MonitoringQuestionInternalId));
			if (answer == null)
				answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductBrandAutomaticAnswerFromDb(productBrandInternalId, productBrandHierarchyInternalId, question.MonitoringQuestionInternalId));
			return answer;
		}

		/// <summary>
		/// Returns answer for the Product Brand and Facings Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productBrandInternalId"></param>
		/// <param name="productBrandHierarchyInternalId"></param>
		/// <param name="question"></param>
		/// <returns></returns>
		internal int? GetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, int productBrandInternalId, int productBrandHierarchyInternalId, FacingsMonitoringQuestion question)
		{
			// The facings answer is an integer count. The manual answer is read before the
			// automatic fallback.
			var answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductBrandAnswerFromDb(productBrandInternalId, productBrandHierarchyInternalId, question.MonitoringQuestionInternalId));
			if (answer == null)
				answer = question.StringToAnswer(monitoringAnswerStorageProxy.GetProductBrandAutomaticAnswerFromDb(productBrandInternalId, productBrandHierarchyInternalId, question.MonitoringQuestionInternalId));
			return answer;
		}

		/// <summary>
		/// Sets answer for the Managing Competition Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="brand"> </param>
		/// <param name="question"></param>
		/// <param name="answer"></param>
		/// <returns></returns>
		internal void SetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, ProductBrand brand, LinearSpaceMonitoringQuestion question, decimal? answer)
		{
			// The answer is stored first. The share-of-shelf recalculation is flagged afterwards,
			// so any recalculation sees the new value.
			monitoringAnswerStorageProxy.UpdateProductBrandAnswer(brand.ProductBrandInternalId, brand.BrandHierarchyInternalId, question.MonitoringQuestionInternalId, question.AnswerToString(answer));
			// Linear space feeds the brand's share of shelf, so every manual change marks that
			// share for recalculation.
			monitoringAnswerStorageProxy.UpdateRecalculateBrandShareOfShelf(brand, true);
		}

		/// <summary>
		/// Sets answer for the Managing Competition Monitoring Question.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="brand"> </param>
		/// <param name="question"></param>
		/// <param name="answer"></param>
		/// <returns></returns>
		internal void SetAnswer(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, ProductBrand brand, FacingsMonitoringQuestion question, int? answer)
		{
			// Facings are stored the same way as linear space, and the brand's share of shelf is
			// flagged for recalculation after the write.
			monitoringAnswerStorageProxy.UpdateProductBrandAnswer(brand.ProductBrandInternalId, brand.BrandHierarchyInternalId, question.MonitoringQuestionInternalId, question.AnswerToString(answer));
			monitoringAnswerStorageProxy.UpdateRecalculateBrandShareOfShelf(brand, true);
		}

		/// <summary>
		/// Counts the products under the brand's subtree; the counting is done by the storage
		/// proxy.
		/// </summary>
		internal int GetProductCountOfSubtree(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy, ProductBrand productBrand)
		{
			return monitoringAnswerStorageProxy.GetProductCountOfSubtree(productBrand);
		}

		/// <summary>
		/// Sets Answer for the Product Brand.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productBrandInternalId"></param>
		/// <param name="brandHierarchyInternalId"></param>
		/// <param name="question"></param>
		/// <param name="answer"> </param>
		internal void SetAnswerFromDigitalMerchandising(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy,
			int productBrandInternalId, int brandHierarchyInternalId, ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
		{
			// Writes only the automatic slot. Manual answers stay as they are, and no
			// recalculation is flagged here.
			monitoringAnswerStorageProxy.UpdateProductBrandAutomaticAnswer(productBrandInternalId, brandHierarchyInternalId, question.MonitoringCategoryQuestionInternalId, question.AnswerToString(answer));
		}

		/// <summary>
		/// Returns answer for the Product Brand from Digital Merchandising.
		/// </summary>
		/// <param name="monitoringAnswerStorageProxy"></param>
		/// <param name="productBrandInternalId"></param>
		/// <param name="productBrandHierarchyInternalId"></param>
		/// <param name="question"></param>
		/// <returns>Answer.</returns>
		internal decimal? GetAnswerFromDigitalMerchandising(HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy,
			int productBrandInternalId, int productBrandHierarchyInternalId, ShareOfShelfMonitoringCategoryQuestion question)
		{
			// Reads the automatic slot alone, with no fallback to the manual answer.
			return question.StringToAnswer(monitoringAnswerStorageProxy.GetProductBrandAutomaticAnswerFromDb(productBrandInternalId, productBrandHierarchyInternalId, question.MonitoringCategoryQuestionInternalId));
		}

		/// <summary>
		/// Builds the brand filter with the product source and product conditions filled in. The
		/// output list holds the product parameters plus the date parameter. The caller must pass
		/// both the statement and these parameters to the same command.
		/// </summary>
		internal string GetBrandsWithPotentialMonitoringProductsConditionStatementWithParameters(Flags monitoringFlags,
		   out List<DbParameter> dbParameters, string brandTableAlias)
		{
			var productRepository = new MonitoringProductCollectionRepository();
			var dataSourceSql = productRepository.GetDataSource(monitoringFlags);
			// withInitMonitoringProduct keeps the answer's initial products whatever the type filters. The template's "where
			// Product.PRD_ID = ..." follows straight after, so the condition text must end in a
			// form that can be joined on.
			dataSourceSql += productRepository.SetDefaultConditionStatement(monitoringFlags, out var parameters, withInitMonitoringProduct: true);
			var statement = OnlyBrandContainingPotentialMonitoringProducts.Replace(ProductConditionMacro, dataSourceSql).Replace(BrandTableAliasMacro, brandTableAlias);
			// The product parameters are copied into a new list so the date parameter can be added
			// without changing the collection returned by the product repository.
			var dbParameterList = new List<DbParameter>(parameters);
			// The parameter name has to match @conditionCurrentDateTimeBrand in the template. The
			// validity dates are compared by calendar day, because the SQL wraps both sides in
			// date().
			dbParameterList.Add(new DbDateTimeParameter("conditionCurrentDateTimeBrand", CurrentDateTime.Instance.Get()));
			dbParameters = dbParameterList;
			return statement;
		}
	}
}

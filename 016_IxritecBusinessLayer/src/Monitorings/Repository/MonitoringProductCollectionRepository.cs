/*
 * Builds the SQL pieces used to list the products a monitoring answer may show, and decides
 * whether one product counts as additional to that answer. GetDataSource picks the FROM body and
 * SetDefaultConditionStatement builds an optional WHERE tail plus its parameters. Both rely on the
 * @guId parameter, which the caller must add itself. The two methods must be called with the same
 * flags, because the tail's init check reads columns that only the left-join source can leave
 * null. IsAdditionalProduct reads the same temporary table for a single product.
 */
#region Usings

using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

#endregion

namespace Ixritec.BusinessLayer.Monitorings.Repository
{
	internal class MonitoringProductCollectionRepository
	{
		#region Private thechnical constants

		private const string OnlyInitMonitoringProductStatement = @"
         Product
            join TemporaryMonitoringAvailableProducts 
              on TemporaryMonitoringAvailableProducts.GuID = @guId 
             and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID
            left outer join ProdCat as ProdCategory
              on ProdCategory.PRC_ID = Product.PRC_ID";

		private const string MonitoringProductWithExtendedStatement = @"
         Product 
            left outer join TemporaryMonitoringAvailableProducts
              on TemporaryMonitoringAvailableProducts.GuID = @guId 
             and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID
             left outer join ProdCat as ProdCategory
              on ProdCategory.PRC_ID = Product.PRC_ID";

		/// <summary>
		/// True only for products listed in the temporary table, and meaningful only with the
		/// left-join source.
		/// </summary>
		private const string InitMonitoringProductStatement = @"
         TemporaryMonitoringAvailableProducts.ProductID is not null";

		/// <summary>
		/// Each flag pair tests the parameter mask against PRD_FLAGS. The positive form needs every
		/// bit of the mask set and the "Not" form needs none of them set. For example, with mask 4
		/// and flags 6, 6 &amp; 4 = 4, so the positive form passes and the "Not" form fails.
		/// </summary>
		private const string POSMaterialStatement = @"
         and ((Product.PRD_FLAGS & @flagAddPrdPosMaterial) = @flagAddPrdPosMaterial)";

		private const string NotPOSMaterialStatement = @"
         and ((Product.PRD_FLAGS & @flagAddPrdNotPosMaterial) = 0)";

		private const string VirtualProductStatement = @"
         and ((Product.PRD_Flags & @flagAddPrdVirtualProduct) = @flagAddPrdVirtualProduct)";

		private const string NotVirtualProductStatement = @"
         and ((Product.PRD_Flags & @flagAddPrdNotVirtualProduct) = 0)";

		private const string CompetetiveProductStatement = @"
         and ((Product.PRD_Flags & @flagAddPrdCompetitiveProduct) = @flagAddPrdCompetitiveProduct)";

		private const string NotCompetetiveProductStatement = @"
         and ((Product.PRD_Flags & @flagAddPrdNotCompetitiveProduct) = 0)";

		private const string ServiceProductStatement = @"
         and ((Product.PRD_Flags & @flagAddPrdServiceProduct) = @flagAddPrdServiceProduct)";

		private const string NotServiceProductStatement = @"
         and ((Product.PRD_Flags & @flagAddPrdNotServiceProduct) = 0)";

		/// <summary>
		/// Reads the two marker columns for one product of one temporary answer, giving at most one
		/// row.
		/// </summary>
		private const string ProductInTemporaryMonitoringAnswerRowsStatement = @"
         select TemporaryMonitoringAvailableProducts.InitializedProduct as InitializedProduct,
                TemporaryMonitoringAvailableProducts.InProductList as InProductList
           from TemporaryMonitoringAvailableProducts
          where TemporaryMonitoringAvailableProducts.GuID = @guId 
            and TemporaryMonitoringAvailableProducts.ProductID = @productId";

		#endregion

		/// <summary>
		/// Pairs with SetDefaultConditionStatement: the extension flag selects the left join, so
		/// unlisted products become candidates too.
		/// </summary>
		internal string GetDataSource(Flags monitoringFlags)
		{
			if (!monitoringFlags.IsSet(EditableMonitoringAnswer.ProdutsCanBeExtended)) {
				return OnlyInitMonitoringProductStatement;
			} else {
				return MonitoringProductWithExtendedStatement;
			}
		}

		/// <summary>
		/// Returns either an empty string or a fragment starting with " and ". dbParameters is
		/// always set, to an empty list when extension is off or no filter applies.
		/// </summary>
		internal string SetDefaultConditionStatement(Flags monitoringFlags, out IEnumerable<DbParameter> dbParameters, bool withInitMonitoringProduct = true)
		{
			string sqlText = string.Empty;
			List<DbParameter> paramList = new List<DbParameter>();

			if (monitoringFlags.IsSet(EditableMonitoringAnswer.ProdutsCanBeExtended)) {
				// A filter is added only when exactly one flag of the pair is set. If both or
				// neither are set, that attribute is left unrestricted. The same rule holds for
				// each of the four pairs below.
				if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedNonVirtualProducts) ^ monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedVirtualProducts)) {
					if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedNonVirtualProducts)) {
						sqlText += NotVirtualProductStatement;
						paramList.Add(new DbIntParameter("flagAddPrdNotVirtualProduct", Product.FlagVirtual));
					}

					if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedVirtualProducts)) {
						sqlText += VirtualProductStatement;
						paramList.Add(new DbIntParameter("flagAddPrdVirtualProduct", Product.FlagVirtual));
					}
				}

				if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedActivePOSMaterial) ^ monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedInactivePOSMaterial)) {
					if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedActivePOSMaterial)) {
						sqlText += POSMaterialStatement;
						paramList.Add(new DbIntParameter("flagAddPrdPosMaterial", Product.FlagPosMaterial));
					}

					if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedInactivePOSMaterial)) {
						sqlText += NotPOSMaterialStatement;
						paramList.Add(new DbIntParameter("flagAddPrdNotPosMaterial", Product.FlagPosMaterial));
					}
				}

				if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedCompetitiveProducts) ^ monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedOwnProducts)) {
					if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedCompetitiveProducts)) {
						sqlText += CompetetiveProductStatement;
						paramList.Add(new DbIntParameter("flagAddPrdCompetitiveProduct", Product.FlagCompetetive));
					}

					if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedOwnProducts)) {
						sqlText += NotCompetetiveProductStatement;
						paramList.Add(new DbIntParameter("flagAddPrdNotCompetitiveProduct", Product.FlagCompetetive));
					}
				}

				if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedActiveService) ^ monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedInactiveService)) {
					if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedActiveService)) {
						sqlText += ServiceProductStatement;
						paramList.Add(new DbIntParameter("flagAddPrdServiceProduct", Product.FlagService));
					}

					if (monitoringFlags.IsSet(EditableMonitoringAnswer.ExtendedInactiveService)) {
						sqlText += NotServiceProductStatement;
						paramList.Add(new DbIntParameter("flagAddPrdNotServiceProduct", Product.FlagService));
					}
				}

				if (!string.IsNullOrEmpty(sqlText)) {
					// When at least one filter was added, the result is " and (<init-check> or ( 1
					// = 1 and ...))", so products already in the answer's initial list pass
					// regardless of the type filters. With withInitMonitoringProduct false the
					// left side is "1 = 0", so only the type filters decide which rows pass.
					sqlText = " and (" + (withInitMonitoringProduct ? InitMonitoringProductStatement : "1 = 0") + " or ( 1 = 1" + sqlText + "))";
				}
			}

			// Parameter names match the placeholders appended above, one parameter per added
			// filter.
			dbParameters = paramList;
			return sqlText;
		}

		/// <summary>
		/// Returns true when the product counts as additional to the answer, and reports through
		/// state whether it is actually present.
		/// </summary>
		internal bool IsAdditionalProduct(Flags monitoringFlags, Guid temporaryAnswerInternalId, int productInternalId, bool existsStopAnswer, out AdditionalMonitoringProductState state)
		{
			// Added is kept for every path except a missing row.
			state = AdditionalMonitoringProductState.Added;

			if (monitoringFlags.IsSet(EditableMonitoringAnswer.ProdutsCanBeExtended)) {
				using (DbDataReaderRow sourceRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProductInTemporaryMonitoringAnswerRowsStatement, true,
					new DbGuidParameter("guId", temporaryAnswerInternalId),
					new DbIntParameter("productId", productInternalId))) {
					// No row means the product is not listed for this answer. It still counts as
					// additional, but is marked as not added.
					if (sourceRow == null) {
						state = AdditionalMonitoringProductState.NotAdded;
						return true;
					}

					// Products from the initial list are never additional. The same holds for
					// products in the product list once a stop answer exists.
					if ((bool)sourceRow.GetBoolValue("InitializedProduct") || ((bool)sourceRow.GetBoolValue("InProductList") && existsStopAnswer)) {
						return false;
					}

					// The row exists but meets neither rule above, so the product was added beyond
					// the initial list.
					return true;
				}
			} else {
				// Without the extension flag no product is ever additional, and state stays Added.
				return false;
			}
		}
	}
}

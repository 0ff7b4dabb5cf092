/*
 * Serves compensation draft lines to the pricing layer through IDocumentItemRepository, reading
 * the TemporaryCompensationItem table. GetDocumentItemIds lists the item ids of a compensation
 * that have a positive quantity. GetDocumentItem loads one such id into a DocumentItem, joining
 * the original order's row for its discount description. The order is matched through the draft's
 * CompensationDraftInternalId held from the constructor. Manual discounts are not stored for
 * compensation lines, so that lookup always answers with an empty dictionary.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    using System.Collections.Generic;
    using System.Linq;

    using Ixritec.BusinessLayer.Documents.Orders;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
    using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
    using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
    using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
    using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
    using Ixritec.BusinessLayer.Products;

    /// <summary>
    /// Contains the CompensationItem database repository methods
    /// </summary>
    internal class CompensationItemRepository : IDocumentItemRepository
    {
        /// <summary>
        /// Lines with zero or negative quantity are left out, so callers iterating these ids never
        /// load them.
        /// </summary>
        internal const string TemporaryOrderItemsStatement = @"
         select TemporaryCompensationItem.CompensationItemInternalId as CompensationItemInternalId
           from TemporaryCompensationItem
          where TemporaryCompensationItem.CompensationInternalId = @orderInternalId
            and TemporaryCompensationItem.Quantity > 0";

        /// <summary>
        /// The left join keeps compensation lines that have no matching original order row; for
        /// those, OriginalDiscountDesc comes back null. The order row is matched by order id and by
        /// the same item id.
        /// </summary>
        internal const string TemporaryOrderItemStatement = @"
         select TemporaryCompensationItem.ProductInternalId as ProductInternalId,
                TemporaryCompensationItem.CompensationItemType as DocumentItemIntType,
                TemporaryCompensationItem.ReasonType as DocumentItemType,
                TemporaryCompensationItem.Quantity as Quantity,
                TemporaryCompensationItem.EachesPerUoM as EachesPerUoM, 
                TemporaryCompensationItem.PriceOfEach as PriceOfEach,
                TemporaryCompensationItem.VATRate as VATRate, 
                TemporaryCompensationItem.VAT2Rate as VAT2Rate, 
                TemporaryCompensationItem.VAT3Rate as VAT3Rate,
                OrderRow.ORDR_DisDesc as OriginalDiscountDesc
           from TemporaryCompensationItem
              left outer join OrderRow
                on OrderRow.ORD_TID = @originalOrdTid
               and OrderRow.ORDR_ID = TemporaryCompensationItem.CompensationItemInternalId
          where TemporaryCompensationItem.CompensationInternalId = @orderInternalId
            and TemporaryCompensationItem.CompensationItemInternalId = @orderItemInternalId";

        private readonly CompensationDraft _compensationDraft;

        internal CompensationItemRepository(CompensationDraft compensationDraft)
        {
            _compensationDraft = compensationDraft;
        }

        /// <summary>
        /// Gets the manual discounts values for the current order item for Compensation
        /// </summary>
        /// <param name="documentInternalId">The current order internal id</param>
        /// <param name="documentItemInternalId">The order item internal id for Compensation</param>
        /// <returns>A dictionary with key-level and value-percent discount</returns>
        public Dictionary<int, decimal> GetManualDiscountsValues(string documentInternalId, int documentItemInternalId)
        {
            // Not supported for Compensation (CompensationLine)
            var manualDiscounts = new Dictionary<int, decimal>();

            // A fresh empty dictionary on every call, so pricing applies no manual discount levels
            // to compensation items.
            return manualDiscounts;
        }

        /// <summary>
        /// Gets all the document item ids of a specific document
        /// </summary>
        /// <param name="documentInternalId">The current order internal id</param>
        /// <returns>An enumerable with all the document item ids of the specific document</returns>
        public IEnumerable<int> GetDocumentItemIds(string documentInternalId)
        {
            // Results are gathered into a list inside the using block, so the reader is disposed
            // before the ids are returned.
            var listToReturn = new List<int>();
            using (var documentItemsDataReader =
                DatabaseContext.Current.Database.ExecuteQuery(
                    TemporaryOrderItemsStatement,
                    false,
                    new DbStringParameter("@orderInternalId", documentInternalId, true)))
            {
                foreach (var documentItemsData in documentItemsDataReader)
                {
                    // A null id becomes 0 and is still added to the list, not skipped.
                    int documentItemInternalId = documentItemsData.GetIntValue("CompensationItemInternalId") ?? 0;
                    listToReturn.Add(documentItemInternalId);
                }
            }

            return listToReturn;
        }

        /// <summary>
        /// Gets the specific document item for the referenced id
        /// </summary>
        /// <param name="documentInternalId">The current order internal id</param>
        /// <param name="documentItemInternalId">The specific document item id</param>
        /// <param name="salesTeamInternalId">The current sales team id</param>
        /// <param name="productStorage">The product storage for pricing</param>
        /// <param name="pricingSettings">The settings for pricing</param>
        /// <returns>The specific order item for the id</returns>
        public DocumentItem GetDocumentItem(string documentInternalId, int documentItemInternalId, int salesTeamInternalId, ProductStorage productStorage, PricingSettings pricingSettings)
        {
            // Created before the query, so a DocumentItem is returned even when no row matches.
            var documentItem = new DocumentItem(documentInternalId, documentItemInternalId, salesTeamInternalId, false, productStorage, pricingSettings);
            using (var documentItemDataRow =
                        DatabaseContext.Current.Database.ExecuteQueryTopOne(
                            TemporaryOrderItemStatement,
                            true,
                            new DbIntParameter("@originalOrdTid", _compensationDraft.CompensationDraftInternalId),
                            new DbStringParameter("@orderInternalId", documentInternalId, true),
                            new DbIntParameter("@orderItemInternalId", documentItemInternalId)))
            {
                if (documentItemDataRow != null)
                {
                    // A null type is treated as Compensation, and any stored value other than
                    // Compensation's number maps to Compensated. For example, a stored
                    // Compensation value gives Compensation, while null also gives Compensation.
                    documentItem.DocumentItemIntType = (documentItemDataRow.GetIntValue("DocumentItemIntType") ?? (int)DocumentItemIntType.Compensation).Equals((int)DocumentItemIntType.Compensation)
                        ? DocumentItemIntType.Compensation
                        : DocumentItemIntType.Compensated;
                    // Filled from the ReasonType column and kept nullable.
                    documentItem.DocumentItemType = documentItemDataRow.GetIntValue("DocumentItemType");
                    documentItem.Quantity = documentItemDataRow.GetDecimalValue("Quantity") ?? decimal.Zero;
                    documentItem.EachesPerUoM = documentItemDataRow.GetDecimalValue("EachesPerUoM") ?? decimal.Zero;
                    documentItem.PriceOfEach = documentItemDataRow.GetDecimalValue("PriceOfEach") ?? decimal.Zero;
                    // VAT rates keep null when unset, whereas quantity, eaches, price and product
                    // id fall back to zero.
                    documentItem.VatRate = documentItemDataRow.GetDecimalValue("VATRate");
                    documentItem.Vat2Rate = documentItemDataRow.GetDecimalValue("VAT2Rate");
                    documentItem.Vat3Rate = documentItemDataRow.GetDecimalValue("VAT3Rate");
                    documentItem.ProductInternalId = documentItemDataRow.GetIntValue("ProductInternalId") ?? 0;
                    documentItem.OriginalDiscountDesc = documentItemDataRow.GetStringValue("OriginalDiscountDesc", true);
                }
                else
                {
                    // Without a row only the quantity is set to zero; every other field keeps what
                    // the constructor gave it.
                    documentItem.Quantity = decimal.Zero;
                }
            }

            return documentItem;
        }
    }
}

/*
 * Holds one discount rule loaded from the repository and decides whether it applies.
 * IsValidForProduct checks the product-level rules in a fixed sequence: combo parent, product
 * codelists, a matching sales team entry and its codelists, the product assignment kind, then
 * packaging. DiscountCollection caches that result per product key.
 * IsValidForBasicRestrictionDocumentItem then applies the per-item rules (item type, delivery date
 * window, campaign, required value) on top of the cached list. The repository is kept so the
 * product list and customer group windows can be loaded when they are first needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts
{
    internal class Discount
    {
        /// <summary>
        /// Product ids for ListOfProducts assignment, fetched from the repository on the first such
        /// check and reused for the life of this instance; Lazy's default thread-safety mode runs
        /// that first load only once even under concurrent access.
        /// </summary>
        private readonly Lazy<List<int>> _productAssignmentIds;
        /// <summary>
        /// Kept for IsValidDeliveryDate, which reads customer group validity windows from it.
        /// </summary>
        private readonly IDiscountRepository _discountRepository;

        internal Discount(int discountInternalId, IDiscountRepository discountRepository)
        {
            DiscountInternalId = discountInternalId;
            _discountRepository = discountRepository;
            // Starts empty rather than null; while it stays empty IsValidForProduct finds no sales
            // team entry and rejects every product.
            SalesTeamData = new List<DiscountSTData>();
            _productAssignmentIds = new Lazy<List<int>>(() => discountRepository.GetProductAssignmentIds(this));
        }

        internal int DiscountInternalId { get; private set; }
        internal string Description { get; set; }
        internal DiscountIntType IntType { get; set; }
        internal DiscountValueType ValueType { get; set; }
        internal DiscountProductAssignmentType ProductAssignment { get; set; }
        /// <summary>
        /// Percentage discounts report Disc and every other value type reports Price, even when the
        /// chosen one is null.
        /// </summary>
        internal decimal? MinMaxManualDiscountValue => ValueType.Equals(DiscountValueType.Percentage) ? Disc : Price;
        internal bool ManualDiscount { get; set; }
        internal bool PromotionalDiscount { get; set; }
        internal int? ProductId { get; set; }
        internal int? ProductCategoryId { get; set; }
        internal int? ProductGroupId { get; set; }
        internal int? CustomerGroupId { get; set; }
        internal int? ComboProductId { get; set; }
        internal decimal? Disc { get; set; }
        internal decimal? Price { get; set; }
        internal decimal? OtherLimitation { get; set; }
        /// <summary>
        /// Disc wins when both are set; e.g. Disc null and Price 12.5 gives 12.5. A null result
        /// makes IsValidForBasicRestrictionDocumentItem reject all but subtotal and
        /// rounding-difference discounts.
        /// </summary>
        internal decimal? Value => Disc ?? Price;
        internal DateTime? ValidFrom { get; set; }
        internal DateTime? ValidTill { get; set; }
        internal decimal? PriceQty { get; set; }
        internal string PriceQtyUnit { get; set; }
        internal long Priority { get; set; }
        internal long? FromPriority { get; set; }
        internal long? ToPriority { get; set; }
        internal long? GoToPriority { get; set; }
        internal decimal? MinPrice { get; set; }
        internal decimal? MaxPrice { get; set; }
        internal decimal? MinQty { get; set; }
        internal decimal? MaxQty { get; set; }
        internal string QtyUnit { get; set; }
        internal int? Subtotal { get; set; }
        internal bool Initialized { get; set; }
        internal int? SetSkipLabel { get; set; }
        internal int? ApplySkipLabel { get; set; }
        internal bool CustomerAdvantage { get; set; }
        internal int? ProductCodelist1 { get; set; }
        internal int? ProductCodelist2 { get; set; }
        internal int? ProductCodelist3 { get; set; }
        internal int? ProductCodelist4 { get; set; }
        internal int? ProductCodelist5 { get; set; }
        internal int? ProductCodelist6 { get; set; }
        internal int? ProductCodelist7 { get; set; }
        internal int? ProductCodelist8 { get; set; }
        internal int? ProductCodelist9 { get; set; }
        internal int? ProductCodelist10 { get; set; }
        internal int? ProductCodelist11 { get; set; }
        internal int? ProductCodelist12 { get; set; }
        /// <summary>
        /// A null or empty list places no restriction on the document item type.
        /// </summary>
        internal List<int> DocumentItemTypeIds { get; set; }
        internal int? CampaignInternalId { get; set; }
        /// <summary>
        /// When set, ProductCategory assignment matches by CategoryIdPath prefix instead of by
        /// exact ProductCategoryId.
        /// </summary>
        internal bool ProductCategoryHierarchy { get; set; }
        internal string CategoryIdPath { get; set; }
        internal List<DiscountSTData> SalesTeamData { get; set; }

        /// <summary>
        /// Checks only rules that depend on the product, its combo parent and the delivery date,
        /// and skips each later step once one fails; DiscountCollection caches the outcome per
        /// combo parent, product and date, so nothing here may read document item fields.
        /// </summary>
        internal bool IsValidForProduct(Product product, Product parentComboProduct, DateTime? deliveryDate)
        {
            var isValid = true;
            // Picks the entry for the product's own sales team; when none exists the discount is
            // rejected below, which also keeps discountSTData non-null for the later steps.
            var discountSTData = SalesTeamData != null ? SalesTeamData.FirstOrDefault(x => x.SalesTeamInternalId == product.SalesTeamInternalId) : null;
            // A discount tied to a combo applies only to components of that exact combo, and never
            // as a manual discount.
            if (ComboProductId.HasValue)
            {
                isValid = parentComboProduct != null && !ManualDiscount && parentComboProduct.ProductInternalId == ComboProductId.Value;
            }
            else
            {
                // Without a combo tie, manual discounts stay off combo components unless they are
                // header discounts; e.g. a manual row discount on a component fails, while an
                // automatic one passes.
                isValid = parentComboProduct == null || !ManualDiscount || IntType == DiscountIntType.HeaderDiscount;
            }

            if (isValid)
            {
                isValid = HasProductValidCodelist(product);
            }
            if (isValid)
            {
                isValid = discountSTData != null;
            }
            if (isValid)
            {
                isValid = discountSTData.HasProductValidSTCodelist(product);
            }

            if (isValid)
            {
                // AllProducts has no case here, so it leaves isValid true.
                switch (ProductAssignment)
                {
                    case DiscountProductAssignmentType.SingleProduct:
                        if (ProductId.HasValue)
                        {
                            // Only a discount with no codelist restriction at all, neither on
                            // itself nor on its sales team entry, may match through the product's
                            // reference product.
                            if (IsDiscountDirectlyForProduct(discountSTData))
                            {
                                if (product.ReferenceProductInternalId.HasValue)
                                {
                                    isValid = ProductId.Equals(product.ReferenceProductInternalId);
                                }
                                else
                                {
                                    isValid = ProductId.Equals(product.ProductInternalId);
                                }
                            }
                            else
                            {
                                isValid = ProductId.Equals(product.ProductInternalId);
                            }
                        }
                        else
                        {
                            isValid = false;
                        }
                        break;
                    case DiscountProductAssignmentType.ListOfProducts:
                        // The first evaluation triggers the repository load of the assigned
                        // product ids.
                        isValid = _productAssignmentIds.Value.Contains(product.ProductInternalId);
                        break;
                    case DiscountProductAssignmentType.ProductGroup:
                        // Group membership is tested at the given delivery date, which may be
                        // null.
                        isValid = ProductGroupId.HasValue && product.IsInGroup(ProductGroupId.Value, deliveryDate);
                        break;
                    case DiscountProductAssignmentType.ProductCategory:
                        if (ProductCategoryId.HasValue)
                        {
                            if (ProductCategoryHierarchy)
                            {
                                // Hierarchy matching needs both paths, and the product path must
                                // begin with the discount path as a plain string prefix.
                                if (CategoryIdPath != null && product.CategoryIdPath != null)
                                {
                                    isValid = product.CategoryIdPath.StartsWith(CategoryIdPath);
                                }
                                else
                                {
                                    isValid = false;
                                }
                            }
                            else
                            {
                                isValid = ProductCategoryId.Equals(product.CategoryId);
                            }
                        }
                        else
                        {
                            isValid = false;
                        }

                        break;
                }
            }

            // Relative and absolute discounts bound to a price unit require the product to have
            // packaging in that unit; other value types skip this check.
            if (isValid && PriceQtyUnit != null)
            {
                if (ValueType == DiscountValueType.Relative || ValueType == DiscountValueType.Absolute)
                {
                    isValid = product.HasPackaging(PriceQtyUnit);
                }
            }

            return isValid;
        }

        /// <summary>
        /// Applies the item-level rules on top of the cached product-level list; each step runs
        /// only while the earlier ones have passed.
        /// </summary>
        internal bool IsValidForBasicRestrictionDocumentItem(DocumentItem documentItem, DocumentSettings documentSettings)
        {
            var isValid = true;
            if (DocumentItemTypeIds != null && DocumentItemTypeIds.Any())
            {
                // A type list limits the discount to standard order items whose type is listed;
                // items of any other kind, or with no type, fail.
                isValid = documentItem.DocumentItemIntType.Equals(DocumentItemIntType.OrderStandard) && documentItem.DocumentItemType.HasValue && DocumentItemTypeIds.Contains(documentItem.DocumentItemType.Value);
            }
            if (isValid)
            {
                isValid = IsValidDeliveryDate(documentItem, documentSettings);
            }
            if (isValid)
            {
                if (CampaignInternalId.HasValue)
                {
                    // A campaign discount needs a campaign order item that belongs to the same
                    // campaign.
                    isValid = documentItem.DocumentItemIntType.Equals(DocumentItemIntType.OrderCampaign) && documentItem.CampaignInternalId.HasValue && documentItem.CampaignInternalId.Equals(CampaignInternalId);
                }
            }
            // Subtotal and rounding-difference discounts may carry no value; all others need Disc
            // or Price.
            if (isValid && IntType != DiscountIntType.Subtotals && IntType != DiscountIntType.RoundingDifference)
            {
                if (Value == null)
                {
                    isValid = false;
                }
            }
            return isValid;
        }

        /// <summary>
        /// When the settings do not allow item delivery dates, this returns true and neither the
        /// date window nor the customer group is checked.
        /// </summary>
        internal bool IsValidDeliveryDate(DocumentItem documentItem, DocumentSettings documentSettings)
        {
            var isValid = true;
            if (documentSettings.IsDocumentItemDeliveryDateAllowed)
            {
                // documentItem may be null, as when called from GetAvailableDiscountsForProduct;
                // the document's date is then used.
                var deliveryDate = documentItem?.DeliveryDate ?? documentSettings.DeliveryDate;
                if (deliveryDate != null)
                {
                    // Open ends default to the widest range, and the upper default stops one day
                    // before DateTime.MaxValue.
                    isValid = deliveryDate >= (ValidFrom ?? DateTime.MinValue) && deliveryDate <= (ValidTill ?? DateTime.MaxValue.AddDays(-1));
                }

                if (isValid)
                {
                    if (CustomerGroupId != null)
                    {
                        // The customer group must have a validity window that contains the
                        // delivery date; with no delivery date the lifted comparisons are false,
                        // so a customer-group discount fails.
                        isValid = _discountRepository.GetCustomerGroupIds().Exists(x => x.Item1 == CustomerGroupId.Value && deliveryDate >= (x.Item2 ?? DateTime.MinValue) && deliveryDate <= (x.Item3 ?? DateTime.MaxValue.AddDays(-1)));
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Returns how many base units the price quantity covers: the packaging size for
        /// PriceQtyUnit (1 with no unit, or when the product returns no size) times PriceQty (taken
        /// as 1 when unset). E.g. packaging 6 and PriceQty 2 give 12.
        /// </summary>
        internal decimal GetPriceAtomicQty(Product product)
        {
            var cv = (PriceQtyUnit == null ? 1 : product.GetPackagingQty(PriceQtyUnit) ?? 1);
            return PriceQty.HasValue ? (cv * PriceQty.Value) : (decimal)cv;
        }

        /// <summary>
        /// Each codelist set on the discount must equal the product's value in the same slot; unset
        /// slots are ignored, and after a mismatch the remaining slots are not compared. E.g.
        /// ProductCodelist3 = 7 passes a product with 7 there and fails one with 8 or null.
        /// </summary>
        private bool HasProductValidCodelist(Product product)
        {
            var isValid = true;
            if (ProductCodelist1.HasValue)
            {
                isValid = ProductCodelist1.Equals(product.ProductCodelist1);
            }
            if (isValid)
            {
                if (ProductCodelist2.HasValue)
                {
                    isValid = ProductCodelist2.Equals(product.ProductCodelist2);
                }
            }
            if (isValid)
            {
                if (ProductCodelist3.HasValue)
                {
                    isValid = ProductCodelist3.Equals(product.ProductCodelist3);
                }
            }
            if (isValid)
            {
                if (ProductCodelist4.HasValue)
                {
                    isValid = ProductCodelist4.Equals(product.ProductCodelist4);
                }
            }
            if (isValid)
            {
                if (ProductCodelist5.HasValue)
                {
                    isValid = ProductCodelist5.Equals(product.ProductCodelist5);
                }
            }
            if (isValid)
            {
                if (ProductCodelist6.HasValue)
                {
                    isValid = ProductCodelist6.Equals(product.ProductCodelist6);
                }
            }
            if (isValid)
            {
                if (ProductCodelist7.HasValue)
                {
                    isValid = ProductCodelist7.Equals(product.ProductCodelist7);
                }
            }
            if (isValid)
            {
                if (ProductCodelist8.HasValue)
                {
                    isValid = ProductCodelist8.Equals(product.ProductCodelist8);
                }
            }
            if (isValid)
            {
                if (ProductCodelist9.HasValue)
                {
                    isValid = ProductCodelist9.Equals(product.ProductCodelist9);
                }
            }
            if (isValid)
            {
                if (ProductCodelist10.HasValue)
                {
                    isValid = ProductCodelist10.Equals(product.ProductCodelist10);
                }
            }
            if (isValid)
            {
                if (ProductCodelist11.HasValue)
                {
                    isValid = ProductCodelist11.Equals(product.ProductCodelist11);
                }
            }
            if (isValid)
            {
                if (ProductCodelist12.HasValue)
                {
                    isValid = ProductCodelist12.Equals(product.ProductCodelist12);
                }
            }
            return isValid;
        }

        /// <summary>
        /// True only when none of the twelve discount codelists and none of the twelve sales team
        /// codelists are set; discountSTData must be non-null, which IsValidForProduct ensures
        /// before it calls this.
        /// </summary>
        private bool IsDiscountDirectlyForProduct(DiscountSTData discountSTData)
        {
            var result = false;
            if (ProductCodelist1 == null && 
            ProductCodelist2 == null &&
            ProductCodelist3 == null &&
            ProductCodelist4 == null &&
            ProductCodelist5 == null &&
            ProductCodelist6 == null &&
            ProductCodelist7 == null &&
            ProductCodelist8 == null &&
            ProductCodelist9 == null &&
            ProductCodelist10 == null &&
            ProductCodelist11 == null &&
            ProductCodelist12 == null &&

            discountSTData.ProductSTCodelist1 == null &&
            discountSTData.ProductSTCodelist2 == null &&
            discountSTData.ProductSTCodelist3 == null &&
            discountSTData.ProductSTCodelist4 == null &&
            discountSTData.ProductSTCodelist5 == null &&
            discountSTData.ProductSTCodelist6 == null &&
            discountSTData.ProductSTCodelist7 == null &&
            discountSTData.ProductSTCodelist8 == null &&
            discountSTData.ProductSTCodelist9 == null &&
            discountSTData.ProductSTCodelist10 == null &&
            discountSTData.ProductSTCodelist11 == null &&
            discountSTData.ProductSTCodelist12 == null
            )
            {
                result = true;
            }
            return result;
        }
    }
}

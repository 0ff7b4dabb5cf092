/*
 * Holds every discount loaded for a document and serves the ones that apply to a product or a
 * document item. LoadItems must run first, because it stores the document settings that key
 * building and filtering read, and it replaces the discount set. Product-level matches from
 * Discount.IsValidForProduct are cached under a lock per combo parent, product and delivery date.
 * Each request copies the cached list and narrows the copy with item-level or date checks and the
 * manual-discount rule, so the cached lists themselves never change.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts
{
    internal class DiscountCollection
    {
        /// <summary>
        /// Guards _productDiscounts, which the lookup methods both read and fill.
        /// </summary>
        private readonly object _availableDiscountsForDocumentItemLock = new object();
        /// <summary>
        /// Product-level match lists keyed by GetKeyProduct's "comboParent_product_deliveryDate"
        /// string.
        /// </summary>
        private readonly Dictionary<string, List<Discount>> _productDiscounts;
        private readonly IDiscountRepository _discountRepository;
        private Dictionary<int, Discount> _allDiscounts;
        /// <summary>
        /// Built on first request by GetAvailableManualDiscountsForDocument and reset to null by
        /// LoadItems.
        /// </summary>
        private List<Discount> _documentManualDiscounts;
        private DocumentSettings _documentSettings;

        internal DiscountCollection(IDiscountRepository discountRepository)
        {
            _allDiscounts = new Dictionary<int, Discount>();
            _productDiscounts = new Dictionary<string, List<Discount>>();
            // A null repository falls back to a new DiscountRepository.
            if (discountRepository != null)
            {
                _discountRepository = discountRepository;
            }
            else
            {
                _discountRepository = new DiscountRepository();
            }
        }

        internal IDiscountRepository DiscountRepository => _discountRepository;

        internal int Count()
        {
            return _allDiscounts.Count;
        }

        internal void LoadItems(DocumentSettings documentSettings, PricingCancellationToken cancelTokenSource)
        {
            _documentSettings = documentSettings;
            // Cached product lists and the manual list are dropped so that nothing computed from
            // earlier discounts or settings survives the reload.
            _allDiscounts.Clear();
            lock (_availableDiscountsForDocumentItemLock)
            {
                _productDiscounts.Clear();
            }

            _documentManualDiscounts = null;
            _allDiscounts = _discountRepository.GetAllDiscount(documentSettings, cancelTokenSource);
        }

        internal Discount GetDiscountAtIndex(int index)
        {
            // Walks the dictionary's enumeration to the index on every call; an index outside 0 to
            // Count()-1 throws.
            return _allDiscounts.ElementAt(index).Value;
        }

        internal Discount GetDiscount(int discountInternalId)
        {
            // Throws KeyNotFoundException for an id that was not loaded.
            return _allDiscounts[discountInternalId];
        }

        internal List<Discount> GetAvailableManualDiscountsForDocument()
        {
            if (_documentManualDiscounts == null)
            {
                _documentManualDiscounts = new List<Discount>();
                foreach (var discount in _allDiscounts.Values.Where(x => x.IntType == DiscountIntType.HeaderDiscount && x.ManualDiscount))
                {
                    _documentManualDiscounts.Add(discount);
                }
            }

            return _documentManualDiscounts;
        }

        internal List<Discount> GetAvailableDiscountsForDocumentItem(DocumentItem documentItem)
        {
            List<Discount> discounts;
            lock (_availableDiscountsForDocumentItemLock)
            {
                // Items with no product, and combo product rows, get no discounts.
                if (documentItem.Product != null && documentItem.Type != DocumentItemType.ComboProductRow)
                {
                    var keyproduct = GetKeyProduct(documentItem.Product, documentItem.ComboParent?.Product, documentItem);
                    discounts = _productDiscounts.ContainsKey(keyproduct) ? _productDiscounts[keyproduct] : CalculateDiscountProduct(documentItem.Product, documentItem.ComboParent?.Product, keyproduct, documentItem);


                }
                else
                {
                    discounts = new List<Discount>();
                }
            }

            // Where with ToList builds a new list, so the item filters leave the cached list
            // unchanged.
            discounts = discounts.Where(x => x.IsValidForBasicRestrictionDocumentItem(documentItem, _documentSettings)).ToList();
            discounts = SetOnlyRowManualDiscountsFirstWithLowestStepNumber(discounts);
            return discounts;
        }

        internal List<Discount> GetAvailableDiscountsForProduct(Product product, Product parentComboProduct)
        {
            List<Discount> discounts;
            lock (_availableDiscountsForDocumentItemLock)
            {
                var keyproduct = GetKeyProduct(product, parentComboProduct, null);
                discounts = _productDiscounts.ContainsKey(keyproduct) ? _productDiscounts[keyproduct] : CalculateDiscountProduct(product, parentComboProduct, keyproduct, null);
            }
            // Drops subtotal discounts, and checks only the delivery date window and customer
            // group, against the document's date because no item is passed.
            discounts = discounts.Where(x => x.IntType != DiscountIntType.Subtotals).ToList();
            discounts = discounts.Where(x => x.IsValidDeliveryDate(null, _documentSettings)).ToList();
            discounts = SetOnlyRowManualDiscountsFirstWithLowestStepNumber(discounts);
            return discounts;
        }

        private List<Discount> SetOnlyRowManualDiscountsFirstWithLowestStepNumber(List<Discount> discounts)
        {
            // When enabled, keeps only the first manual row discount in list order, plus every
            // automatic and header discount; e.g. [A manual row, B automatic, C manual row, D
            // manual header] becomes [A, B, D]. Discount does not override Equals, so the match is
            // by reference.
            if (_documentSettings.IsOnlyRowManualDiscountsFirstWithLowestStepNumber)
            {
                var firsManualDiscount = discounts.FirstOrDefault(x => x.ManualDiscount && x.IntType != DiscountIntType.HeaderDiscount);
                if (firsManualDiscount != null)
                {
                    discounts = discounts.Where(x => x.Equals(firsManualDiscount) || !x.ManualDiscount || x.IntType == DiscountIntType.HeaderDiscount).ToList();
                }
            }
            return discounts;
        }

        private string GetKeyProduct(Product product, Product parentComboProduct, DocumentItem documentItem)
        {
            var keyComboParentProduct = parentComboProduct != null ? parentComboProduct.ProductInternalId.ToString() : "NULL";
            var keyDeliveryDate = "NULL";
            if (_documentSettings.IsDocumentItemDeliveryDateAllowed)
            {
                if (documentItem != null && documentItem.DeliveryDate.HasValue)
                {
                    keyDeliveryDate = documentItem.DeliveryDate.Value.ToString(CultureInfo.InvariantCulture);
                }
                else if (_documentSettings.DeliveryDate.HasValue)
                {
                    keyDeliveryDate = _documentSettings.DeliveryDate.Value.ToString(CultureInfo.InvariantCulture);
                }
            }

            // No combo parent, product 42 and no date give "NULL_42_NULL"; the date part uses the
            // invariant culture, so the key does not change with the thread culture.
            return keyComboParentProduct + "_" + product.ProductInternalId + "_" + keyDeliveryDate;
        }

        private List<Discount> CalculateDiscountProduct(Product product, Product parentComboProduct, string key, DocumentItem documentItem)
        {
            // Uses the item's date only when item dates are allowed and the item has one,
            // otherwise the document's date.
            var deliveryDate = _documentSettings.IsDocumentItemDeliveryDateAllowed ? documentItem?.DeliveryDate ?? _documentSettings.DeliveryDate : _documentSettings.DeliveryDate;
            var discounts = _allDiscounts.Values.Where(x => x.IsValidForProduct(product, parentComboProduct, deliveryDate)).ToList();
            // Add throws on a key that already exists; both callers hold the lock and check
            // ContainsKey before calling.
            _productDiscounts.Add(key, discounts);
            return discounts;
        }
    }
}

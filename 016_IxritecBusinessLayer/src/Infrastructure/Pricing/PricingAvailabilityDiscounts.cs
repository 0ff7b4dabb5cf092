/*
 * Lists the discounts a catalog product can get under the current document settings. Initialize
 * must run first: it stores the settings, loads the discount collection and creates the product
 * cache, and GetDiscounts fails with null fields otherwise. GetDiscounts expands a combo product
 * into its members. Each product is then looked up as a pricing product for one or more sales
 * teams. The discounts found for each are merged into one list with no repeated
 * DiscountInternalId.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing
{
    /// <summary>
    /// PricingAvailabesDiscounts class controls the available discount calculaion process
    /// </summary>
    internal class PricingAvailabilityDiscounts
    {
        private DocumentSettings _documentSettings;
        private DiscountCollection _discountCollection;
        private ProductStorage _productStorage;

        internal void Initialize(DocumentSettings documentSettings)
        {
            _documentSettings = documentSettings;
            _discountCollection = new DiscountCollection(null);
            // The token is created here and held nowhere else, so no other code can cancel this
            // load.
            _discountCollection.LoadItems(documentSettings, new PricingCancellationToken());

            var productRepository = new ProductRepository();
            // Products are cached by id for the life of this object, so repeated GetDiscounts
            // calls reuse loaded products.
            _productStorage = new ProductStorage(productRepository);
        }

        internal IEnumerable<Discount> GetDiscounts(BusinessLayer.Products.Product product)
        {
            var result = new List<Discount>();

            // For a combo product only its members are priced, each with the combo passed as
            // parent; the combo on its own is never looked up.
            if (product.IsComboProduct)
            {
                var comboProductMembers = product.GetComboProductMembers();
                comboProductMembers.LoadItems();
                foreach (ComboProductMember comboProductMember in comboProductMembers)
                {
                    AddDiscounts(result, comboProductMember, product);
                }
            }
            else
            {
                AddDiscounts(result, product, null);
            }

            return result;
        }

        private void AddDiscounts(List<Discount> result, BusinessLayer.Products.Product product, BusinessLayer.Products.Product parentComboProduct)
        {
            // With no sales team on the document, every sales team the filter returns for the
            // product is tried and the results are merged; if none are returned, the product adds
            // no discounts.
            if (_documentSettings.SalesTeamInternalId == null)
            {
                var salesTeams = new SalesTeamCollection();
                var salesTeamFilterBuilder = new SalesTeamCollectionFilterBuilder();
                salesTeamFilterBuilder.FilterSalesTeamForProduct(product);
                salesTeams.LoadItems(salesTeamFilterBuilder);

                foreach (SalesTeam salesTeam in salesTeams)
                {
                    var pricingParentComboProduct = parentComboProduct != null ? _productStorage.GetProduct(parentComboProduct.ProductInternalId, salesTeam.SalesTeamInternalId) : null;
                    var pricingProduct = _productStorage.GetProduct(product.ProductInternalId, salesTeam.SalesTeamInternalId);
                    // The arguments are pricing products here, so this call resolves to the second
                    // overload, not back to this one.
                    AddDiscounts(result, pricingProduct, pricingParentComboProduct);
                }

            }
            else
            {
                // Value is safe here because the null case was handled above.
                var pricingParentComboProduct = parentComboProduct != null ? _productStorage.GetProduct(parentComboProduct.ProductInternalId, _documentSettings.SalesTeamInternalId.Value) : null;
                var pricingProduct = _productStorage.GetProduct(product.ProductInternalId, _documentSettings.SalesTeamInternalId.Value);
                AddDiscounts(result, pricingProduct, pricingParentComboProduct);
            }
        }

        private void AddDiscounts(List<Discount> result, Products.Product product, Products.Product parentComboProduct)
        {
            foreach (Discount discount in _discountCollection.GetAvailableDiscountsForProduct(product, parentComboProduct))
            {
                // The first discount seen for an id is kept. Example: members returning discounts
                // 5,7 and 7,9 give 5,7,9.
                if (!result.Exists(x => x.DiscountInternalId == discount.DiscountInternalId))
                {
                    result.Add(discount);
                }
            }
        }

    }
}

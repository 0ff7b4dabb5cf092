/*
 * Models one priced line of a document: its identity, quantity and unit data, net values, up to
 * three VAT rates and values, and the discount lists the calculators attach. The three internal
 * constructors cover a stored document row (plain or combo), a product row built from a product
 * and a row type, and a combo member that copies the document id, row id, sales team, product
 * storage and settings from its parent row. Each of them goes through the private constructor,
 * which sets Type and creates an empty ComboMembers list. The Identifier each constructor builds
 * is the key that storage uses to match the same row across reloads.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using System;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Documents
{
    internal class DocumentItem
    {
        private readonly PricingSettings _pricingSettings;
        private readonly ProductStorage _productStorage;
        private readonly RoundingTools _roundingTools;
        private readonly int _salesTeamInternalId;

        private DocumentItem(DocumentItemType type, string documentInternalId, int? documentItemInternalId, int salesTeamInternalId, ProductStorage productStorage, PricingSettings pricingSettings)
        {
            Type = type;
            DocumentInternalId = documentInternalId;
            // Product rows pass null here, so their DocumentItemInternalId is 0.
            DocumentItemInternalId = documentItemInternalId.GetValueOrDefault();
            _salesTeamInternalId = salesTeamInternalId;
            ComboMembers = new List<DocumentItem>();
            _roundingTools = new RoundingTools();
            _productStorage = productStorage;
            _pricingSettings = pricingSettings;
        }

        internal DocumentItem(string documentInternalId, int documentItemInternalId, int salesTeamInternalId, bool comboProduct, ProductStorage productStorage, PricingSettings pricingSettings) :
            this(comboProduct ? Calculators.DocumentItemType.ComboProductRow : Calculators.DocumentItemType.Row, documentInternalId, documentItemInternalId, salesTeamInternalId, productStorage, pricingSettings)
        {
            // A plain row puts the Product type in its prefix even though its Type is Row, so row
            // 5 gives "Product_5" and combo row 5 gives "ComboProductRow_5"; enum values format by
            // name.
            Identifier = string.Format("{0}_{1}", comboProduct ? Calculators.DocumentItemType.ComboProductRow : Calculators.DocumentItemType.Product, documentItemInternalId.ToString());
        }

        internal DocumentItem(Ixritec.BusinessLayer.Products.Product product, CodelistItem rowType, int salesTeamInternalId, ProductStorage productStorage, PricingSettings pricingSettings) :
            this(Calculators.DocumentItemType.Product, null, null, salesTeamInternalId, productStorage, pricingSettings)
        {
            // Product rows have no document ids, so the product and the row type's codelist and
            // item are what tell them apart.
            Identifier = IdentifierForProduct(product, rowType);
            ProductInternalId = product.ProductInternalId;
            DocumentItemType = rowType.CodelistItemInternalId;
        }

        internal DocumentItem(int comboMemberInternalId, DocumentItem parentDocumentItem) :
            this(Calculators.DocumentItemType.ComboMemberRow, parentDocumentItem.DocumentInternalId, parentDocumentItem.DocumentItemInternalId, parentDocumentItem._salesTeamInternalId, parentDocumentItem._productStorage, parentDocumentItem._pricingSettings)
        {
            // DocumentItemInternalId already holds the parent's id here, so member 3 of row 7 gets
            // "ComboMemberRow_7_3".
            Identifier = string.Format("{0}_{1}_{2}", Calculators.DocumentItemType.ComboMemberRow, DocumentItemInternalId, comboMemberInternalId.ToString());
            DocumentItemComboMemberInternalId = comboMemberInternalId;
            ComboParent = parentDocumentItem;
        }

        internal static string IdentifierForProduct(Ixritec.BusinessLayer.Products.Product product, CodelistItem rowType)
        {
            // For example, product 12 with codelist 4 and item 2 gives "Product_12_4_2".
            return string.Format("{0}_{1}_{2}_{3}", Calculators.DocumentItemType.Product, product.ProductInternalId, rowType.CodelistInternalId, rowType.CodelistItemInternalId);
        }

        internal string Identifier { get; }
        internal string DocumentInternalId { get; }
        internal int DocumentItemInternalId { get; }
        internal int? DocumentItemComboMemberInternalId { get; }
        internal int ProductInternalId { get; set; }
        internal Product Product
        {
            get
            {
                // Looks the product up on every read using the current ProductInternalId and sales
                // team, so changing ProductInternalId changes what this returns.
                return _productStorage.GetProduct(ProductInternalId, _salesTeamInternalId);
            }
        }
        internal DocumentItem ComboParent { get; }
        internal List<DocumentItem> ComboMembers { get; }
        internal DocumentItemType Type { get; }
        internal DocumentItemIntType DocumentItemIntType { get; set; }
        internal DateTime? DeliveryDate { get; set; }
        internal int? DocumentItemType { get; set; }
        internal int? CampaignInternalId { get; set; }
        internal decimal Quantity { get; set; }
        internal decimal UnitsInCombo { get; set; }
        internal decimal EachesPerUoM { get; set; }
        internal decimal PriceOfEach { get; set; }
        internal decimal? VatRate { get; set; }
        internal decimal ValueWithoutVat { get; set; }
        internal decimal ValueWithoutDiscountsAndVat { get; set; }
        internal decimal InitialValueWithoutVAT { get; set; }
        internal decimal? VatValue { get; set; }

        internal decimal? Vat2Rate { get; set; }
        internal decimal? Vat2Value { get; set; }

        internal decimal? Vat3Rate { get; set; }
        internal decimal? Vat3Value { get; set; }
        internal decimal TotalVatValue
        {
            get
            {
                // Missing VAT values count as zero, so a row with only the first rate set returns
                // just VatValue.
                return VatValue.GetValueOrDefault(0) + Vat2Value.GetValueOrDefault(0) + Vat3Value.GetValueOrDefault(0);
            }
        }
        internal AppliedDiscountCollection AppliedDiscountCollection { get; set; }
        internal List<Discount> AvailableManualDiscounts { get; set; }
        internal List<Discount> AvailableDiscounts { get; set; }
        internal List<Discount> OldAvailableDiscounts { get; set; }
        internal decimal AtomicQuantity
        {
            get
            {
                // For example, Quantity 3 with 12 eaches per unit gives 36.
                return Quantity * EachesPerUoM;
            }
        }

        internal decimal SaleUnitBasePrice
        {
            get
            {
                // For example, PriceOfEach 0.25 with 12 eaches gives 3.00 before rounding with
                // MathRounding.
                return _roundingTools.Round(PriceOfEach * EachesPerUoM, _pricingSettings.MathRounding);
            }
        }
        internal decimal ItemBasePrice
        {
            get
            {
                // Rounds twice: the unit price is rounded first, then multiplied by Quantity and
                // rounded again, so 3.004 per unit × 10 rounds to 3.00 and gives 30.00, not 30.04.
                return _roundingTools.Round(SaleUnitBasePrice * Quantity, _pricingSettings.MathRounding);
            }
        }
        internal string OriginalDiscountDesc { get; set; }
    }
}

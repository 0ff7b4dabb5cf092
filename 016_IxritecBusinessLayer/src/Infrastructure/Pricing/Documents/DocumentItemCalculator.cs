/*
 * Works out a document row's final prices. Recalculate fetches the discounts that apply to the
 * row, builds an AppliedDiscountCollection over a rounded base price, lets it load the applied
 * discounts, and then FinalizeRowPrices turns the collection's prices into the row's net values,
 * VAT values and per-discount subtotals. DiscountCalculationMode decides the scale: UNIT works on
 * one sale unit and multiplies by quantity at the end, while ROW and ROWMINUNIT work on the whole
 * row from the start. Combo product rows are not run through discounts; RecalculateComboProduct
 * and GetComboProductSubtotals add up member rows, which therefore have to be recalculated first.
 * Recalculate also returns the other rows whose prices may change because of this one.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Documents
{
    internal class DocumentItemCalculator
    {
        private readonly DiscountCollection _availableDiscountCollection;
        private readonly PricingSettings _pricingSettings;
        private readonly RoundingTools _roundingTools;
        private readonly IDocumentItemRepository _documentItemRepository;
        private readonly DocumentSettings _documentSettings;
        internal DocumentItemCalculator(DiscountCollection availableDiscountCollection, PricingSettings pricingSettings, IDocumentItemRepository documentItemRepository, DocumentSettings documentSettings)
        {
            _availableDiscountCollection = availableDiscountCollection;
            _pricingSettings = pricingSettings;
            _documentItemRepository = documentItemRepository;
            _documentSettings = documentSettings;
            _roundingTools = new RoundingTools();
        }

        /// <summary>
        /// When affectedDocumentItem is true the row is being recalculated because another row
        /// changed, and an empty list comes back, so the cascade does not go on from it;
        /// initializeItem only controls whether the manual discount list is refreshed.
        /// </summary>
        internal List<DocumentItem> Recalculate(DocumentItem documentItem, DocumentItemStorage documentItemStorage, bool affectedDocumentItem, bool initializeItem)
        {
            var result = new List<DocumentItem>();
            var discounts = _availableDiscountCollection.GetAvailableDiscountsForDocumentItem(documentItem);
            // Stored on the row because later Recalculate calls for other rows read it, and
            // storage copies it into OldAvailableDiscounts when the row is reloaded.
            documentItem.AvailableDiscounts = discounts;
            if (initializeItem)
            {
                // Manual discounts are listed only for rows whose DocumentItemType has a value,
                // and header discounts are left out of that list.
                if (documentItem.DocumentItemType != null)
                {
                    var manualDiscounts = discounts.Where(x => x.IntType != DiscountIntType.HeaderDiscount && x.ManualDiscount).ToList();
                    documentItem.AvailableManualDiscounts = manualDiscounts;
                }
            }
            // The base price is computed and rounded to DiscountsRounding before the collection is
            // built, so every discount starts from the rounded figure.
            var basePrice = GetCalculateBasePrice(documentItem);
            documentItem.AppliedDiscountCollection = new AppliedDiscountCollection(documentItem, basePrice, discounts, documentItemStorage, _pricingSettings, _documentItemRepository, _documentSettings);
            // Must run before FinalizeRowPrices, which reads the last, base and start prices and
            // the Subtotals that loading fills in.
            documentItem.AppliedDiscountCollection.LoadItems(affectedDocumentItem);
            FinalizeRowPrices(documentItem);
            if (!affectedDocumentItem)
            {
                // Only the row that started the change collects the rows its discounts may affect.
                result.AddRange(documentItem.AppliedDiscountCollection.PossiblyAffectedDocumentItems);
                if (_documentSettings.IsDocumentItemDeliveryDateAllowed && documentItem.OldAvailableDiscounts != null)
                {
                    // Finds group discounts the row had at its previous load but no longer has,
                    // matched by DiscountInternalId; this check only runs when the settings allow
                    // per-item delivery dates and the row has an earlier discount list.
                    foreach (var missingDiscount in documentItem.OldAvailableDiscounts.Where(x => x.IntType.Equals(DiscountIntType.GroupDiscount)).ToList().Where(x => discounts.All(y => y.DiscountInternalId != x.DiscountInternalId)))
                    {
                        // For example, if group discount 10 dropped off this row, every other row
                        // with positive quantity that still lists discount 10 in
                        // AvailableDiscounts is returned for recalculation.
                        foreach (var relevantDocumentItem in documentItemStorage.AllDocumentItems.Where(x => x.Quantity > 0 && x != documentItem && x.AvailableDiscounts != null && x.AvailableDiscounts.Any(y => y.DiscountInternalId.Equals(missingDiscount.DiscountInternalId))))
                        {
                            // The same row can come from PossiblyAffectedDocumentItems or from
                            // several missing discounts, so it is added once.
                            if (!result.Contains(relevantDocumentItem))
                            {
                                result.Add(relevantDocumentItem);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Used only in combo products
        /// </summary>
        internal void RecalculateComboProduct(DocumentItem documentItem)
        {
            // Member rows must already hold their finalized values, because this only adds them
            // up.
            FinalizeComboRowPrices(documentItem);
        }

        /// <summary>
        /// Adds member subtotals per discount id; for example, member A with {5: 1.20} and member B
        /// with {5: 0.80, 9: 2.00} give {5: 2.00, 9: 2.00}. Each member needs a set
        /// AppliedDiscountCollection, so members must have gone through Recalculate first.
        /// </summary>
        internal Dictionary<int, decimal> GetComboProductSubtotals(DocumentItem documentItem)
        {
            var comboProductSubtotals = new Dictionary<int, decimal>();
            foreach (var comboMemberItem in documentItem.ComboMembers)
            {
                var comboMemberSubtotals = comboMemberItem.AppliedDiscountCollection.Subtotals;
                foreach (var discountInternalId in comboMemberSubtotals.Keys.ToList())
                {
                    decimal subtotal = 0;
                    if (comboProductSubtotals.ContainsKey(discountInternalId))
                    {
                        subtotal = comboProductSubtotals[discountInternalId];
                    }
                    subtotal += comboMemberSubtotals[discountInternalId];
                    comboProductSubtotals[discountInternalId] = subtotal;
                }
            }
            return comboProductSubtotals;
        }

        private decimal GetCalculateBasePrice(DocumentItem documentItem)
        {
            var price = 0.0m;
            // UNIT prices one sale unit, ROW and ROWMINUNIT price the whole row; any other mode
            // leaves the price at 0.
            if (_pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.UNIT))
            {
                price = documentItem.SaleUnitBasePrice;
            }
            else if (_pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.ROW) || _pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.ROWMINUNIT))
            {
                price = documentItem.ItemBasePrice;
            }

            // For example, in ROW mode with a unit price of 3.00 and Quantity 4 this starts from
            // 12.00, and in UNIT mode from 3.00.
            return _roundingTools.Round(price, _pricingSettings.DiscountsRounding);
        }

        /// <summary>
        /// Výpočty finalnych cien pred ďalším zaokrúhlením
        /// Prepočíta Vat 
        /// </summary>
        private void FinalizeRowPrices(DocumentItem documentItem)
        {
            var discountCollection = documentItem.AppliedDiscountCollection;
            // The last price is the one left after all applied discounts; in UNIT mode all three
            // prices are per sale unit.
            var appliedDiscountBasePrice = discountCollection.GetLastPrice();
            var basePrice = discountCollection.GetBasePrice();
            var startPrice = discountCollection.GetStartPrice();
            var quantity = documentItem.Quantity;
            decimal priceWithoutVat = 0;
            decimal priceWithoutDiscountAndVat = 0;
            decimal initialPriceWithoutVat = 0;
            if (_pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.UNIT))
            {
                // Per-unit prices are scaled to the row here, so a last price of 2.50 with
                // Quantity 4 gives 10.00.
                priceWithoutDiscountAndVat = _roundingTools.Round(basePrice * quantity, _pricingSettings.DiscountsRounding);
                initialPriceWithoutVat = _roundingTools.Round(startPrice * quantity, _pricingSettings.DiscountsRounding);
                priceWithoutVat = _roundingTools.Round(appliedDiscountBasePrice * quantity, _pricingSettings.DiscountsRounding);
            }
            else if (_pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.ROW) || _pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.ROWMINUNIT))
            {
                // In the row modes the collection already works with row totals, so no quantity is
                // applied.
                priceWithoutDiscountAndVat = basePrice;
                initialPriceWithoutVat = startPrice;
                priceWithoutVat = appliedDiscountBasePrice;
            }
            // A second rounding to EndPricesRounding follows the DiscountsRounding used above,
            // giving the final row values.
            priceWithoutDiscountAndVat = _roundingTools.Round(priceWithoutDiscountAndVat, _pricingSettings.EndPricesRounding);
            initialPriceWithoutVat = _roundingTools.Round(initialPriceWithoutVat, _pricingSettings.EndPricesRounding);
            priceWithoutVat = _roundingTools.Round(priceWithoutVat, _pricingSettings.EndPricesRounding);

            decimal? vatValue;
            decimal? vat2Value;
            decimal? vat3Value;
            // VAT is worked out from the discounted row price; whether that price is net or gross
            // depends on PricesIncludeVat.
            VatCalculator.RecalculateVat(_pricingSettings, _roundingTools, priceWithoutVat, documentItem.VatRate, documentItem.Vat2Rate, documentItem.Vat3Rate, out vatValue, out vat2Value, out vat3Value);
            // When prices include VAT, VAT is taken out of each value after it has been worked
            // out, so all three values are net; each uses the VAT of its own value.
            if (_pricingSettings.PricesIncludeVat)
            {
                var totalVatValue = vatValue.GetValueOrDefault(0);
                if (vat2Value.HasValue)
                {
                    totalVatValue += vat2Value.Value;
                }
                if (vat3Value.HasValue)
                {
                    totalVatValue += vat3Value.Value;
                }

                // Reuses the VAT from the call above; for example, gross 121.00 at 21% gives VAT
                // 21.00 and net 100.00.
                priceWithoutVat = _roundingTools.Round(_roundingTools.Round(priceWithoutVat - totalVatValue, _pricingSettings.DiscountsRounding), _pricingSettings.EndPricesRounding);
                // The undiscounted and initial values need their own VAT share, so
                // GetTotalVatValue recomputes it from each value.
                priceWithoutDiscountAndVat = _roundingTools.Round(_roundingTools.Round(priceWithoutDiscountAndVat - GetTotalVatValue(priceWithoutDiscountAndVat, documentItem), _pricingSettings.DiscountsRounding), _pricingSettings.EndPricesRounding);
                initialPriceWithoutVat = _roundingTools.Round(_roundingTools.Round(initialPriceWithoutVat - GetTotalVatValue(initialPriceWithoutVat, documentItem), _pricingSettings.DiscountsRounding), _pricingSettings.EndPricesRounding);
            }

            // PriceOfEach is only rounded here; it is never made net, even when prices include
            // VAT.
            documentItem.PriceOfEach = _roundingTools.Round(documentItem.PriceOfEach, _pricingSettings.DiscountsRounding);
            documentItem.ValueWithoutDiscountsAndVat = priceWithoutDiscountAndVat;
            documentItem.InitialValueWithoutVAT = initialPriceWithoutVat;
            documentItem.ValueWithoutVat = priceWithoutVat;
            documentItem.VatValue = vatValue;
            documentItem.Vat2Value = vat2Value;
            documentItem.Vat3Value = vat3Value;
            // In UNIT mode the collection's subtotals are per unit, so each is scaled to the row,
            // for example 0.30 × Quantity 4 gives 1.20; the row modes leave them as they are.
            if (_pricingSettings.DiscountCalculationMode.Equals(CalculateAndRoundDiscounts.UNIT))
            {
                foreach (var discountId in discountCollection.Subtotals.Keys.ToList())
                {
                    var subtotal = discountCollection.Subtotals[discountId];
                    subtotal = _roundingTools.Round(subtotal * quantity, _pricingSettings.EndPricesRounding);
                    discountCollection.Subtotals[discountId] = subtotal;
                }
            }
        }

        /// <summary>
        /// Gives the VAT contained in or added to the given price, using the row's three rates
        /// through the same calculator as the row price.
        /// </summary>
        private decimal GetTotalVatValue(decimal price, DocumentItem documentItem)
        {
            decimal? vatValue;
            decimal? vat2Value;
            decimal? vat3Value;
            VatCalculator.RecalculateVat(_pricingSettings, _roundingTools, price, documentItem.VatRate, documentItem.Vat2Rate, documentItem.Vat3Rate, out vatValue, out vat2Value, out vat3Value);
            return vatValue.GetValueOrDefault(0) + vat2Value.GetValueOrDefault(0) + vat3Value.GetValueOrDefault(0);
        }

        /// <summary>
        /// Adds up the member rows' values and rounds them once at the end; a combo with no members
        /// ends with zero values and null VAT.
        /// </summary>
        private void FinalizeComboRowPrices(DocumentItem comboProductDocumentItem)
        {
            decimal priceWithoutVat = 0;
            decimal priceWithoutDiscountAndVat = 0;
            decimal initialPriceWithoutVat = 0;
            decimal priceOfEach = 0;
            decimal? vatValueTotal = null;
            decimal? vat2ValueTotal = null;
            decimal? vat3ValueTotal = null;
            foreach (var comboMember in comboProductDocumentItem.ComboMembers)
            {
                priceWithoutVat = priceWithoutVat + comboMember.ValueWithoutVat;
                priceWithoutDiscountAndVat = priceWithoutDiscountAndVat + comboMember.ValueWithoutDiscountsAndVat;
                initialPriceWithoutVat = initialPriceWithoutVat + comboMember.InitialValueWithoutVAT;
                // The combo unit price is the sum of each member's full unit price times its units
                // in the combo; for example, 0.50 × 2 eaches × 3 units adds 3.00.
                priceOfEach = priceOfEach + (comboMember.PriceOfEach * comboMember.EachesPerUoM * comboMember.UnitsInCombo);
                // The total stays null only while every member so far has no value; once any
                // member has one, members without a value count as zero.
                vatValueTotal = vatValueTotal.HasValue || comboMember.VatValue.HasValue ? vatValueTotal.GetValueOrDefault(0) + comboMember.VatValue.GetValueOrDefault(0) : (decimal?)null;
                vat2ValueTotal = vat2ValueTotal.HasValue || comboMember.Vat2Value.HasValue ? vat2ValueTotal.GetValueOrDefault(0) + comboMember.Vat2Value.GetValueOrDefault(0) : (decimal?)null;
                vat3ValueTotal = vat3ValueTotal.HasValue || comboMember.Vat3Value.HasValue ? vat3ValueTotal.GetValueOrDefault(0) + comboMember.Vat3Value.GetValueOrDefault(0) : (decimal?)null;
            }
            comboProductDocumentItem.PriceOfEach = _roundingTools.Round(priceOfEach, _pricingSettings.DiscountsRounding);
            comboProductDocumentItem.ValueWithoutDiscountsAndVat = _roundingTools.Round(priceWithoutDiscountAndVat, _pricingSettings.EndPricesRounding);
            comboProductDocumentItem.InitialValueWithoutVAT = _roundingTools.Round(initialPriceWithoutVat, _pricingSettings.EndPricesRounding);
            comboProductDocumentItem.ValueWithoutVat = _roundingTools.Round(priceWithoutVat, _pricingSettings.EndPricesRounding);
            comboProductDocumentItem.VatValue = vatValueTotal;
            comboProductDocumentItem.Vat2Value = vat2ValueTotal;
            comboProductDocumentItem.Vat3Value = vat3ValueTotal;
        }

    }
}

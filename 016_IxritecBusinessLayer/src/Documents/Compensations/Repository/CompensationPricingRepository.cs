/*
 * Prices the items of a temporary compensation draft and rebuilds the draft's totals, then writes
 * item and document totals back through the draft's temporary repository. The constructor turns
 * the global Configuration into one PricingSettings instance, which the item storage and every
 * rounding step share. Item entry points first set a base price (InitBasePrice), then compute the
 * net value and VAT (RecalculateItem), and then rebuild the document totals (SetTotalsOrder).
 * Totals are rebuilt from scratch on each call. Items are summed into VAT groups, VAT is
 * recomputed for receipt mode, a cent rounding difference is spread onto one VAT group, and the
 * end-price rounding comes last.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    /// <summary>
    /// Holds per-draft pricing state. The two VatTotal fields are only valid during and after a
    /// SetTotalsOrder pass, because AddDocumentItem fills them and CalculateCentRounding reads
    /// them.
    /// </summary>
    internal class CompensationPricingRepository
    {
        /// <summary>
        /// Number of decimal places used for the discount percentage that GetDiscountDesc puts into
        /// a description, independent of the configured rounding settings.
        /// </summary>
        private const int ManualDiscountRounding = 4;
        private readonly RoundingTools _roundingTools;
        private readonly CompensationDraft _compensationDraft;
        private readonly PricingSettings _pricingSettings;
        /// <summary>
        /// Lazy, so the discount factory is only built when a discount description is actually
        /// parsed or produced.
        /// </summary>
        private readonly Lazy<CompensationDiscountFactory> _compensationDiscountFactory;
        private readonly DocumentItemStorage _documentItemStorage;
        private readonly CompensationItemRepository _compensationItemRepository;

        /// <summary>
        /// VAT type one group most recently touched by AddDocumentItem. It is the group that
        /// receives the cent rounding difference under the RECENTVAT setting.
        /// </summary>
        private VatTotal _lastVatLevel;
        /// <summary>
        /// VAT type one group with the lowest rate seen in the current totals pass. It receives the
        /// cent rounding difference under the OVAT setting.
        /// </summary>
        private VatTotal _minimalVatLevel;

        internal CompensationPricingRepository(CompensationDraft compensationDraft)
        {
            _compensationDraft = compensationDraft;

            _roundingTools = new RoundingTools();

            _compensationDiscountFactory = new Lazy<CompensationDiscountFactory>(() =>
            {
                return new CompensationDiscountFactory();
            });

            _pricingSettings = new PricingSettings();
            // Settings must be filled before DocumentItemStorage is built below, because the
            // storage receives this same instance.
            SetPricingSettings(_pricingSettings);

            _compensationItemRepository = new CompensationItemRepository(_compensationDraft);

            var productStorage = new ProductStorage(new ProductRepository());

            _documentItemStorage = new DocumentItemStorage(_compensationItemRepository, productStorage, _pricingSettings);

            // Only the sales team id is copied at construction, so a later change of the draft's
            // sales team is not seen by the storage.
            _documentItemStorage.SalesTeamInternalId = _compensationDraft.SalesTeam.SalesTeamInternalId;
        }

        #region init prices

        /// <summary>
        /// Copies configuration into the settings. Each Round* enum maps to a digit count 0 to 4,
        /// so RoundRowDiscounts.Two gives DiscountsRounding = 2. An enum value outside the listed
        /// cases leaves that property as the PricingSettings constructor set it.
        /// </summary>
        private void SetPricingSettings(PricingSettings pricingSettings)
        {
            pricingSettings.CentsRounding = Configuration.CentRounding;
            pricingSettings.CentsRoundingForDirectSale = Configuration.CentRoundingForPP;
            pricingSettings.DiscountCalculationMode = Configuration.CalculateAndRoundDiscounts;
            pricingSettings.PricesIncludeVat = Configuration.ProductPricesIncludeVAT;
            pricingSettings.VatCalculationMode = Configuration.RoundVATAs;
            pricingSettings.VatRounding = Configuration.RoundVATTo;

            switch (Configuration.RoundRowDiscounts)
            {
                case RoundRowDiscounts.No:
                    pricingSettings.DiscountsRounding = 0;
                    break;
                case RoundRowDiscounts.One:
                    pricingSettings.DiscountsRounding = 1;
                    break;
                case RoundRowDiscounts.Two:
                    pricingSettings.DiscountsRounding = 2;
                    break;
                case RoundRowDiscounts.Three:
                    pricingSettings.DiscountsRounding = 3;
                    break;
                case RoundRowDiscounts.Four:
                    pricingSettings.DiscountsRounding = 4;
                    break;
                default:
                    break;
            }

            switch (Configuration.RoundEndPrices)
            {
                case RoundEndPricesTo.No:
                    pricingSettings.EndPricesRounding = 0;
                    break;
                case RoundEndPricesTo.One:
                    pricingSettings.EndPricesRounding = 1;
                    break;
                case RoundEndPricesTo.Two:
                    pricingSettings.EndPricesRounding = 2;
                    break;
                case RoundEndPricesTo.Three:
                    pricingSettings.EndPricesRounding = 3;
                    break;
                case RoundEndPricesTo.Four:
                    pricingSettings.EndPricesRounding = 4;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reprices every item of the temporary compensation one by one and then rebuilds the
        /// document totals once, rather than after each item.
        /// </summary>
        internal void ReinitializationAllItems()
        {
            foreach (var documentItemInternalId in _compensationItemRepository.GetDocumentItemIds(_compensationDraft.TemporaryCompensationInternalId))
            {
                InitializationItem(documentItemInternalId);
            }

            SetTotalsOrder();
        }

        /// <summary>
        /// Sets the item's price from InitBasePrice, recomputes its net and VAT values and persists
        /// them. It does not rebuild document totals, so a caller other than
        /// ReinitializationAllItems must trigger SetTotalsOrder afterwards. Returns the new price
        /// of each unit.
        /// </summary>
        internal decimal InitializationItem(int documentItemInternalId)
        {
            var documentItem = _documentItemStorage.GetDocumentItem(_compensationDraft.TemporaryCompensationInternalId, documentItemInternalId, true);

            // PriceOfEach must be set before RecalculateItem, which works from the item's sale
            // unit base price.
            documentItem.PriceOfEach = InitBasePrice(documentItem, documentItem.OriginalDiscountDesc);

            RecalculateItem(documentItem);
            _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemTotals(_compensationDraft.TemporaryCompensationInternalId,
                                                                  documentItem.DocumentItemInternalId, documentItem.VatValue, documentItem.Vat2Value, documentItem.Vat3Value, documentItem.ValueWithoutVat);

            return documentItem.PriceOfEach;
        }

        //return base price after discount
        internal decimal InitBasePrice(DocumentItem documentItem, string originalDiscountDesc)
        {
            decimal basePriceAfterDiscount = decimal.Zero;

            var percentageInReason = _compensationDraft.GetPercentageReasonManualyItem(documentItem.DocumentItemInternalId);
            if (!percentageInReason.HasValue)
            {
                var isManual = false;
                if (originalDiscountDesc != null)
                {
                    // A description that yields no discount, or a non-manual one, falls through to
                    // the codelist or plain base price below.
                    var discount = _compensationDiscountFactory.Value.GetDiscount(originalDiscountDesc);
                    if (discount != null && discount.IsManual)
                    {
                        isManual = true;
                        var basePrice = _compensationDraft.CompensationInitializationRepository.InitializationBasePrice(documentItem.ProductInternalId);
                        basePriceAfterDiscount = RecalculateBasePrice(basePrice, discount);
                        // Records the resulting percentage, so the next call takes the
                        // stored-percentage branch. With base 200 and a 10% manual discount the
                        // price is 180, and 90 is stored. The next call then gives 200 * 90 / 100
                        // = 180 again.
                        AddPercentageReasonManualyItem(documentItem.DocumentItemInternalId, basePrice, basePriceAfterDiscount);
                    }
                }
                if (!isManual)
                {
                    CodelistItem compensatedRowType = null;
                    // Only compensated rows with a type are looked up. Compensation rows always
                    // use the plain base price here.
                    if (documentItem.DocumentItemIntType == DocumentItemIntType.Compensated && documentItem.DocumentItemType.HasValue)
                    {
                        compensatedRowType = CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensatedRowType, documentItem.DocumentItemType.Value);
                    }

                    if (compensatedRowType != null && compensatedRowType.DecimalValue.HasValue)
                    {
                        basePriceAfterDiscount = RecalculateBasePrice(_compensationDraft.CompensationInitializationRepository.InitializationBasePrice(documentItem.ProductInternalId),
                            compensatedRowType.DecimalValue.Value);
                    }
                    else
                    {
                        basePriceAfterDiscount = _compensationDraft.CompensationInitializationRepository.InitializationBasePrice(documentItem.ProductInternalId);
                    }
                }
            }
            else
            {
                // A stored percentage is a share of the base price, not a discount. A stored value
                // of 90 with base 50 gives 45.
                basePriceAfterDiscount = RecalculateBasePrice(_compensationDraft.CompensationInitializationRepository.InitializationBasePrice(documentItem.ProductInternalId), percentageInReason.Value);
            }

            _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemChangeBasePrice(_compensationDraft.TemporaryCompensationInternalId, documentItem.DocumentItemInternalId, basePriceAfterDiscount);
            return basePriceAfterDiscount;
        }

        /// <summary>
        /// Reprices a compensated row from its current values, persists them, and copies net and
        /// the three VAT values onto the editable row. Document totals are then rebuilt.
        /// </summary>
        internal void RecalculateCompensatedItem(EditableCompensatedItem editableCompensatedItem)
        {
            var documentItem = _documentItemStorage.GetDocumentItem(_compensationDraft.TemporaryCompensationInternalId, editableCompensatedItem.CompensatedItemInternalId, true);
            RecalculateItem(documentItem);
            _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemTotals(_compensationDraft.TemporaryCompensationInternalId, documentItem.DocumentItemInternalId,
                                                                  documentItem.VatValue, documentItem.Vat2Value, documentItem.Vat3Value, documentItem.ValueWithoutVat);

            editableCompensatedItem.ValueWithoutVAT = documentItem.ValueWithoutVat;
            editableCompensatedItem.VAT = documentItem.VatValue;
            editableCompensatedItem.VAT2 = documentItem.Vat2Value;
            editableCompensatedItem.VAT3 = documentItem.Vat3Value;

            SetTotalsOrder();
        }

        /// <summary>
        /// Same flow as RecalculateCompensatedItem, applied to a compensation row that is looked up
        /// by its own id.
        /// </summary>
        internal void RecalculateCompensationItem(EditableCompensationItem editableCompensationItem)
        {
            var documentItem = _documentItemStorage.GetDocumentItem(_compensationDraft.TemporaryCompensationInternalId, editableCompensationItem.CompensationItemInternalId, true);
            RecalculateItem(documentItem);
            _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemTotals(_compensationDraft.TemporaryCompensationInternalId, documentItem.DocumentItemInternalId,
                                                                 documentItem.VatValue, documentItem.Vat2Value, documentItem.Vat3Value, documentItem.ValueWithoutVat);

            editableCompensationItem.ValueWithoutVAT = documentItem.ValueWithoutVat;
            editableCompensationItem.VAT = documentItem.VatValue;
            editableCompensationItem.VAT2 = documentItem.Vat2Value;
            editableCompensationItem.VAT3 = documentItem.Vat3Value;

            SetTotalsOrder();
        }

        /// <summary>
        /// Keeps reasonPercentualValue percent of the price and rounds to the end-price digits. A
        /// base of 250 with 80 gives 200. A value of 100 keeps the price, and 0 gives zero.
        /// </summary>
        internal decimal RecalculateBasePrice(decimal basePrice, decimal reasonPercentualValue)
        {
            return _roundingTools.Round(basePrice * (reasonPercentualValue / OneHunred), _pricingSettings.EndPricesRounding);
        }

        /// <summary>
        /// Only manual discounts change the price. Percentage subtracts that share (200 with 15
        /// gives 170), and Absolute replaces the price with the discount value. A non-manual
        /// discount returns the base price unrounded, while a manual one of another value type
        /// returns it rounded.
        /// </summary>
        internal decimal RecalculateBasePrice(decimal basePrice, CompensationDiscount discount)
        {
            var basePriceAfterDiscount = basePrice;

            if (discount.IsManual)
            {
                if (discount.ValueType.Equals(CompensationDiscountType.Percentage))
                {
                    basePriceAfterDiscount = basePrice - ((basePrice / OneHunred) * discount.Value);
                }
                else if (discount.ValueType.Equals(CompensationDiscountType.Absolute))
                {
                    basePriceAfterDiscount = discount.Value;
                }

                basePriceAfterDiscount = _roundingTools.Round(basePriceAfterDiscount, _pricingSettings.EndPricesRounding);
            }

            return basePriceAfterDiscount;
        }

        /// <summary>
        /// Builds a manual percentage discount description only when the stored percentage differs
        /// from the row reason's percentage, with 100 assumed when the reason has none. A stored
        /// value of 90 against reason 100 gives a 10% discount. It returns null when nothing is
        /// stored or the two percentages match.
        /// </summary>
        internal string GetDiscountDesc(EditableCompensatedItem editableCompensatedItem)
        {
            string discountDesc = null;
            var percentageInReason = _compensationDraft.GetPercentageReasonManualyItem(editableCompensatedItem.CompensatedItemInternalId);
            if (percentageInReason.HasValue)
            {
                if (percentageInReason.Value != editableCompensatedItem.Reason.DecimalValue.GetValueOrDefault(100))
                {
                    // A product whose base price is zero gets a 0% discount, because no percentage
                    // of zero can be meaningful.
                    decimal resultPercentage = _compensationDraft.GetBasePrice(editableCompensatedItem.Product) == decimal.Zero ? decimal.Zero : OneHunred - percentageInReason.Value;

                    resultPercentage = _roundingTools.Round(resultPercentage, ManualDiscountRounding);

                    discountDesc = _compensationDiscountFactory.Value.GetDiscountDesc(new CompensationDiscount(CompensationDiscountType.Percentage, resultPercentage, true));
                }
            }
            return discountDesc;
        }

        /// <summary>
        /// Stores the new price as a percentage of the initial one, unrounded: 180 of 200 gives 90.
        /// A zero or negative initial price stores nothing, which also avoids dividing by zero.
        /// </summary>
        internal void AddPercentageReasonManualyItem(int compensatedItemInternalId, decimal initBasePrice, decimal basePrice)
        {
            if (initBasePrice > decimal.Zero)
            {
                var resultPercentage = basePrice / initBasePrice * OneHunred;
                _compensationDraft.AddPercentageReasonManualyItem(compensatedItemInternalId, resultPercentage);
            }
        }

        #endregion

        #region totals

        /// <summary>
        /// Computes one item's net value and VAT values from unit price and quantity. With
        /// PricesIncludeVat the product is a gross amount, and that gross amount is what goes to
        /// VatCalculator. Subtracting the VAT sum then yields the net value.
        /// </summary>
        private void RecalculateItem(DocumentItem documentItem)
        {
            // Calculate NON-VAT value
            documentItem.ValueWithoutVat = documentItem.SaleUnitBasePrice;            
            // Rounded first to the row discount digits and then to the end-price digits. A unit
            // price of 12.10 with quantity 2 gives 24.20.
            documentItem.ValueWithoutVat = _roundingTools.Round(decimal.Multiply(documentItem.ValueWithoutVat,
                                                                                 documentItem.Quantity),
                                                    _pricingSettings.DiscountsRounding);

            documentItem.ValueWithoutVat = _roundingTools.Round(documentItem.ValueWithoutVat,
                                         _pricingSettings.EndPricesRounding);


            decimal? vatValue,
                     vat2Value,
                     vat3Value;

            VatCalculator.RecalculateVat(_pricingSettings, _roundingTools, documentItem.ValueWithoutVat, documentItem.VatRate, documentItem.Vat2Rate, documentItem.Vat3Rate,
                out vatValue, out vat2Value, out vat3Value);


            // In gross mode all three VAT parts are taken out. For example, 24.20 gross with VAT
            // 4.20 and no second or third VAT leaves 20.00 net.
            if (_pricingSettings.PricesIncludeVat)
            {
                decimal totalVatValue = vatValue ?? 0;
                if (vat2Value.HasValue)
                {
                    totalVatValue += vat2Value.Value;
                }
                if (vat3Value.HasValue)
                {
                    totalVatValue += vat3Value.Value;
                }

                documentItem.ValueWithoutVat = _roundingTools.Round(
                                                _roundingTools.Round(decimal.Subtract(documentItem.ValueWithoutVat, totalVatValue), _pricingSettings.DiscountsRounding),
                                                _pricingSettings.EndPricesRounding);
            }


            documentItem.VatValue = vatValue;
            documentItem.Vat2Value = vat2Value;
            documentItem.Vat3Value = vat3Value;
        }

        /// <summary>
        /// All draft totals, the VAT group list and both tracked groups are reset first, because
        /// AddDocumentItem only adds to them. Without the reset a second call would double every
        /// total. The following steps must run in this order. CalculateTotalVat may replace
        /// TotalValue, cent rounding works on that value, and end-price rounding is applied last,
        /// just before the totals are persisted.
        /// </summary>
        private void SetTotalsOrder()
        {
            _compensationDraft.TotalValue = decimal.Zero;
            _compensationDraft.TotalValueWithoutVAT = decimal.Zero;
            _compensationDraft.CompensatingTotalValue = decimal.Zero;
            _compensationDraft.CompensatingTotalValueWithoutVAT = decimal.Zero;
            _compensationDraft.CompensatedTotalValue = decimal.Zero;
            _compensationDraft.CompensatedTotalValueWithoutVAT = decimal.Zero;
            _compensationDraft.VatTotals = new List<VatTotal>();
            _minimalVatLevel = null;
            _lastVatLevel = null;

            foreach (var documentItem in _documentItemStorage.AllDocumentItems)
            {
                AddDocumentItem(documentItem);
            }

            CalculateTotalVat(_compensationDraft);
            CalculateCentRounding(_compensationDraft);
            EndPricesRounding(_compensationDraft);

            // update compensation
            _compensationDraft.CompensationTemporaryRepository.UpdateCompensationTotals(_compensationDraft);
        }

        /// <summary>
        /// Adds one item to the overall totals and to either the compensating or the compensated
        /// totals. An item of any other type counts only toward the overall totals. Each VAT part
        /// with a rate is then accumulated into a group keyed by VAT type and rate.
        /// </summary>
        private void AddDocumentItem(DocumentItem documentItem)
        {
            // TOTAL and TOTAL WITHOUT VAT
            _compensationDraft.TotalValueWithoutVAT = decimal.Add(_compensationDraft.TotalValueWithoutVAT, documentItem.ValueWithoutVat);
            _compensationDraft.TotalValue = decimal.Add(_compensationDraft.TotalValue,
                decimal.Add(documentItem.ValueWithoutVat, documentItem.VatValue.GetValueOrDefault(0) + documentItem.Vat2Value.GetValueOrDefault(0) + documentItem.Vat3Value.GetValueOrDefault(0)));

            switch (documentItem.DocumentItemIntType)
            {
                case DocumentItemIntType.Compensation:
                    _compensationDraft.CompensatingTotalValueWithoutVAT = decimal.Add(_compensationDraft.CompensatingTotalValueWithoutVAT, documentItem.ValueWithoutVat);
                    _compensationDraft.CompensatingTotalValue = decimal.Add(_compensationDraft.CompensatingTotalValue,
                        decimal.Add(documentItem.ValueWithoutVat, documentItem.VatValue.GetValueOrDefault(0) + documentItem.Vat2Value.GetValueOrDefault(0) + documentItem.Vat3Value.GetValueOrDefault(0)));
                    break;

                case DocumentItemIntType.Compensated:
                    _compensationDraft.CompensatedTotalValueWithoutVAT = decimal.Add(_compensationDraft.CompensatedTotalValueWithoutVAT, documentItem.ValueWithoutVat);
                    _compensationDraft.CompensatedTotalValue = decimal.Add(_compensationDraft.CompensatedTotalValue,
                        decimal.Add(documentItem.ValueWithoutVat, documentItem.VatValue.GetValueOrDefault(0) + documentItem.Vat2Value.GetValueOrDefault(0) + documentItem.Vat3Value.GetValueOrDefault(0)));
                    break;
            }

            // VAT TOTALS 
            if (documentItem.VatRate.HasValue)
            {
                // SingleOrDefault stays valid because a group is only added when this lookup found
                // none, so each type and rate pair appears at most once.
                var vatTotal = _compensationDraft.VatTotals.SingleOrDefault(x => x.VatType.Equals(VatType.TypeOne) && x.VatRate.Equals(documentItem.VatRate));
                if (vatTotal == null)
                {
                    vatTotal = new VatTotal(VatType.TypeOne, documentItem.VatRate.Value);
                    _compensationDraft.VatTotals.Add(vatTotal);

                    // Only type one groups are candidates for the minimal and last VAT levels. The
                    // first new group becomes the minimum, and later groups replace it only with a
                    // strictly lower rate.
                    if (_minimalVatLevel == null)
                    {
                        _minimalVatLevel = vatTotal;
                    }
                    else
                    {
                        var vatRate = _minimalVatLevel.VatRate;
                        if (vatRate.CompareTo(documentItem.VatRate.Value) > 0)
                        {
                            _minimalVatLevel = vatTotal;
                        }
                    }
                }

                // Set for every item with a type one rate, including items whose group already
                // existed. It therefore ends as the group of the last such item in storage order.
                _lastVatLevel = vatTotal;

                vatTotal.VatValue = decimal.Add(vatTotal.VatValue, documentItem.VatValue.GetValueOrDefault());
                vatTotal.VatTotalValue = decimal.Add(vatTotal.VatTotalValue, documentItem.ValueWithoutVat);
                vatTotal.VatTotalValueWithVat = decimal.Add(vatTotal.VatTotalValueWithVat, decimal.Add(documentItem.ValueWithoutVat, documentItem.VatValue.GetValueOrDefault()));
            }

            if (documentItem.Vat2Rate.HasValue)
            {
                var vat2Total = _compensationDraft.VatTotals.SingleOrDefault(x => x.VatType.Equals(VatType.TypeTwo) && x.VatRate.Equals(documentItem.Vat2Rate));
                if (vat2Total == null)
                {
                    vat2Total = new VatTotal(VatType.TypeTwo, documentItem.Vat2Rate.Value);
                    _compensationDraft.VatTotals.Add(vat2Total);
                }

                vat2Total.VatValue = decimal.Add(vat2Total.VatValue, documentItem.Vat2Value.GetValueOrDefault());
                vat2Total.VatTotalValue = decimal.Add(vat2Total.VatTotalValue, documentItem.ValueWithoutVat);
                vat2Total.VatTotalValueWithVat = decimal.Add(vat2Total.VatTotalValueWithVat, decimal.Add(documentItem.ValueWithoutVat, documentItem.Vat2Value.GetValueOrDefault()));
            }

            if (documentItem.Vat3Rate.HasValue)
            {
                var vat3Total = _compensationDraft.VatTotals.SingleOrDefault(x => x.VatType.Equals(VatType.TypeThree) && x.VatRate.Equals(documentItem.Vat3Rate));
                if (vat3Total == null)
                {
                    vat3Total = new VatTotal(VatType.TypeThree, documentItem.Vat3Rate.Value);
                    _compensationDraft.VatTotals.Add(vat3Total);
                }

                vat3Total.VatValue = decimal.Add(vat3Total.VatValue, documentItem.Vat3Value.GetValueOrDefault());
                vat3Total.VatTotalValue = decimal.Add(vat3Total.VatTotalValue, documentItem.ValueWithoutVat);
                vat3Total.VatTotalValueWithVat = decimal.Add(vat3Total.VatTotalValueWithVat, decimal.Add(documentItem.ValueWithoutVat, documentItem.Vat3Value.GetValueOrDefault()));
            }
        }

        /// <summary>
        /// In RECEIPT mode each group's VAT is recomputed from the group sum rather than from the
        /// summed item VATs. With prices including VAT, a gross of 121 at rate 21 gives 121 * 21 /
        /// 121 = 21 VAT and 100 net. Without VAT, 100 net at rate 21 gives 21 VAT and 121 gross.
        /// Groups of all three VAT types are included.
        /// </summary>
        private void CalculateTotalVat(CompensationDraft compensationDraft)
        {
            decimal totalVat = decimal.Zero;
            foreach (var vatTotal in compensationDraft.VatTotals)
            {
                decimal vat;
                if (_pricingSettings.VatCalculationMode == RoundVATAs.RECEIPT)
                {
                    var vatRate = vatTotal.VatRate;
                    if (_pricingSettings.PricesIncludeVat)
                    {
                        var vatTotalValueWithVat = vatTotal.VatTotalValueWithVat;
                        vat = decimal.Multiply(vatTotalValueWithVat, vatRate);
                        vat = decimal.Divide(vat, decimal.Add(100, vatRate));
                        vat = _roundingTools.Round(vat, _pricingSettings.DiscountsRounding);
                        vat = _roundingTools.RoundVat(vat, _pricingSettings.VatRounding);
                        vatTotal.VatValue = vat;
                        vatTotal.VatTotalValue = decimal.Subtract(vatTotalValueWithVat, vat);
                    }
                    else
                    {
                        var vatTotalValue = vatTotal.VatTotalValue;
                        vat = decimal.Multiply(vatTotalValue, vatRate);
                        vat = decimal.Divide(vat, 100);
                        vat = _roundingTools.Round(vat, _pricingSettings.DiscountsRounding);
                        vat = _roundingTools.RoundVat(vat, _pricingSettings.VatRounding);
                        vatTotal.VatValue = vat;
                        vatTotal.VatTotalValueWithVat = decimal.Add(vatTotalValue, vat);
                    }
                }
                else
                {
                    vat = vatTotal.VatValue;
                }

                totalVat = decimal.Add(totalVat, vat);
            }

            // Only receipt mode replaces the overall total. In other modes TotalValue keeps the
            // per-item sums built in AddDocumentItem.
            if (_pricingSettings.VatCalculationMode == RoundVATAs.RECEIPT)
            {
                compensationDraft.TotalValue = decimal.Add(compensationDraft.TotalValueWithoutVAT, totalVat);
            }
        }

        /// <summary>
        /// Stores the difference between the total rounded by RoundTotal and the total itself. If
        /// RoundTotal turns 100.03 into 100.05, CentRoundingValue is 0.02. TotalValue itself is
        /// left unchanged.
        /// </summary>
        private void CalculateCentRounding(CompensationDraft compensationDraft)
        {
            var totalRounding = _roundingTools.RoundTotal(compensationDraft.TotalValue, _pricingSettings.CentsRounding);
            compensationDraft.CentRoundingValue = decimal.Subtract(totalRounding, compensationDraft.TotalValue);

            // A nonzero difference is pushed into one VAT group chosen by the setting. Other
            // settings, or a draft with no type one group, leave every group unchanged.
            if (compensationDraft.CentRoundingValue.CompareTo(decimal.Zero) != 0)
            {
                VatTotal vatTotal = null;
                switch (_pricingSettings.CentsRoundingForDirectSale)
                {
                    case CentRoundingForPP.OVAT:
                        vatTotal = _minimalVatLevel;
                        break;

                    case CentRoundingForPP.RECENTVAT:
                        vatTotal = _lastVatLevel;
                        break;

                    default:
                        break;
                }

                if (vatTotal != null)
                {
                    var vatRate = vatTotal.VatRate;
                    var vatTotalValueWithVat = vatTotal.VatTotalValueWithVat;
                    // The chosen group's gross grows by the difference, and its VAT is then
                    // recomputed as contained in that gross. This holds regardless of
                    // PricesIncludeVat, and the net value is the remainder.
                    vatTotalValueWithVat = decimal.Add(vatTotalValueWithVat, compensationDraft.CentRoundingValue);

                    var newVat = decimal.Multiply(vatTotalValueWithVat, vatRate);
                    newVat = decimal.Divide(newVat, decimal.Add(100, vatRate));
                    newVat = _roundingTools.Round(newVat, _pricingSettings.DiscountsRounding);
                    newVat = _roundingTools.RoundVat(newVat, _pricingSettings.VatRounding);
                    vatTotal.VatValue = newVat;
                    vatTotal.VatTotalValueWithVat = vatTotalValueWithVat;
                    vatTotal.VatTotalValue = decimal.Subtract(vatTotalValueWithVat, newVat);
                }
            }
        }

        /// <summary>
        /// Final pass that rounds the compensated, compensating and overall gross totals, the cent
        /// difference and every VAT group to the end-price digits. It runs after the cent rounding,
        /// so those adjusted values are rounded too.
        /// </summary>
        private void EndPricesRounding(CompensationDraft compensationDraft)
        {
            compensationDraft.CompensatedTotalValue = _roundingTools.Round(compensationDraft.CompensatedTotalValue, _pricingSettings.EndPricesRounding);
            compensationDraft.CompensatedTotalValueWithoutVAT = _roundingTools.Round(compensationDraft.CompensatedTotalValueWithoutVAT, _pricingSettings.EndPricesRounding);

            compensationDraft.CompensatingTotalValue = _roundingTools.Round(compensationDraft.CompensatingTotalValue, _pricingSettings.EndPricesRounding);
            compensationDraft.CompensatingTotalValueWithoutVAT = _roundingTools.Round(compensationDraft.CompensatingTotalValueWithoutVAT, _pricingSettings.EndPricesRounding);

            compensationDraft.TotalValue = _roundingTools.Round(compensationDraft.TotalValue, _pricingSettings.EndPricesRounding);
            compensationDraft.CentRoundingValue = _roundingTools.Round(compensationDraft.CentRoundingValue, _pricingSettings.EndPricesRounding);

            foreach (var vatTotal in compensationDraft.VatTotals)
            {
                vatTotal.VatTotalValue = _roundingTools.Round(vatTotal.VatTotalValue, _pricingSettings.EndPricesRounding);
                vatTotal.VatTotalValueWithVat = _roundingTools.Round(vatTotal.VatTotalValueWithVat, _pricingSettings.EndPricesRounding);
                vatTotal.VatValue = _roundingTools.Round(vatTotal.VatValue, _pricingSettings.EndPricesRounding);
            }
        }

        /// <summary>
        /// Divisor that turns percentages into factors in the base price and discount calculations.
        /// </summary>
        private const decimal OneHunred = 100;

        #endregion
    }
}

/*
 * Builds a document's totals from its items and groups VAT into one bucket per VAT type and rate.
 * Recalculate is the only entry point. It adds every item with positive quantity and then, in this
 * order, recomputes receipt-level VAT, works out cent rounding and applies final rounding; each
 * step reads what the one before it wrote. The totals and buckets are zeroed only in the
 * constructor, and Recalculate only adds to them.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Documents
{
    using System.Collections.Generic;
    using System.Linq;

    using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

    internal class Document
    {
        /// <summary>
        /// Created fresh for each Document; all rounding goes through it with a mode taken from
        /// _pricingSettings.
        /// </summary>
        private readonly RoundingTools _roundingTools;
        private readonly PricingSettings _pricingSettings;
        /// <summary>
        /// Holds at most one VatTotal per VAT type and rate, because a new bucket is added only
        /// when the lookup finds none.
        /// </summary>
        private readonly List<VatTotal> _vatTotals;

        /// <summary>
        /// The type-one bucket of the most recently added item that had a VatRate; cent rounding
        /// uses it in RECENTVAT mode.
        /// </summary>
        private VatTotal _lastVatLevel;
        /// <summary>
        /// The type-one bucket with the lowest rate seen; cent rounding uses it in OVAT mode. Stays
        /// null if no item has a VatRate.
        /// </summary>
        private VatTotal _minimalVatLevel;

        internal Document(PricingSettings pricingSettings)
        {
            this._roundingTools = new RoundingTools();
            this._vatTotals = new List<VatTotal>();

            this._pricingSettings = pricingSettings;

            this.TotalValueWithoutVat = System.Decimal.Zero;
            this.TotalValueWithoutDiscountsAndVat = System.Decimal.Zero;
            this.TotalValue = System.Decimal.Zero;
            this.CentRoundingValue = System.Decimal.Zero;
        }

        internal decimal TotalValueWithoutVat { get; private set; }

        internal decimal TotalValueWithoutDiscountsAndVat { get; private set; }

        internal decimal TotalValue { get; private set; }

        internal decimal CentRoundingValue { get; private set; }

        internal List<VatTotal> VatTotals
        {
            get
            {
                // Returns a new list, so callers cannot add or remove buckets, but it holds the
                // same VatTotal objects, so changes to their values do reach the stored buckets.
                return this._vatTotals.ToList();
            }
        }

        internal void Recalculate(DocumentItemStorage documentItemStorage)
        {
            // Items with zero or negative quantity are left out of every total and every VAT
            // bucket.
            var documentItems = 
                from x in documentItemStorage.AllDocumentItems
                where x.Quantity > System.Decimal.Zero
                select x;

            foreach (var item in documentItems)
            {
                this.AddDocumentItem(item);
            }

            // Must run before cent rounding, because in RECEIPT mode it replaces TotalValue, and
            // cent rounding is computed from TotalValue.
            this.CalculateTotalVat();
            this.CalculateCentRounding();
            this.EndPricesRounding();
        }

        private void AddDocumentItem(DocumentItem documentItem)
        {
            // Each document total is a plain sum of the matching item values; rounding happens
            // only at the end.
            this.TotalValueWithoutDiscountsAndVat = System.Decimal.Add(this.TotalValueWithoutDiscountsAndVat, documentItem.ValueWithoutDiscountsAndVat);

            this.TotalValueWithoutVat = System.Decimal.Add(this.TotalValueWithoutVat, documentItem.ValueWithoutVat);
            this.TotalValue = System.Decimal.Add(this.TotalValue, System.Decimal.Add(documentItem.ValueWithoutVat, documentItem.TotalVatValue));

            if (documentItem.VatRate != null)
            {
                // Decimal equality ignores scale, so rates such as 21 and 21.00 fall into the same
                // bucket. SingleOrDefault stays valid because each type and rate key is stored
                // only once.
                var vat = this._vatTotals.SingleOrDefault(
                    x => x.VatType.Equals(VatType.TypeOne) && x.VatRate.Equals(documentItem.VatRate));
                if (vat == null)
                {
                    vat = new VatTotal(VatType.TypeOne, (decimal)documentItem.VatRate);
                    this._vatTotals.Add(vat);

                    if (this._minimalVatLevel == null)
                    {
                        this._minimalVatLevel = vat;
                    }
                    else
                    {
                        decimal rate = this._minimalVatLevel.VatRate;
                        // Only a strictly lower rate replaces the current minimum, so on a tie the
                        // bucket created first is kept.
                        if (rate.CompareTo((decimal)documentItem.VatRate) > 0)
                        {
                            this._minimalVatLevel = vat;
                        }
                    }
                }

                // A missing VatValue adds zero VAT, but the item's net value is still added to the
                // bucket's base.
                vat.VatValue = System.Decimal.Add(vat.VatValue, documentItem.VatValue ?? System.Decimal.Zero);                
                vat.VatTotalValue = System.Decimal.Add(vat.VatTotalValue, documentItem.ValueWithoutVat);
                vat.VatTotalValueWithVat = System.Decimal.Add(vat.VatTotalValueWithVat, System.Decimal.Add(documentItem.ValueWithoutVat, documentItem.VatValue ?? System.Decimal.Zero));

                this._lastVatLevel = vat;
            }

            // Type-two and type-three buckets never update _minimalVatLevel or _lastVatLevel, so
            // cent rounding can only adjust a type-one bucket.
            if (documentItem.Vat2Rate != null)
            {
                var vat = this._vatTotals.SingleOrDefault(x => x.VatType.Equals(VatType.TypeTwo) && x.VatRate.Equals((decimal)documentItem.Vat2Rate));
                if (vat == null)
                {
                    vat = new VatTotal(VatType.TypeTwo, (decimal)documentItem.Vat2Rate);
                    this._vatTotals.Add(vat);
                }

                vat.VatValue = System.Decimal.Add(vat.VatValue, documentItem.Vat2Value ?? System.Decimal.Zero);
                vat.VatTotalValue = System.Decimal.Add(vat.VatTotalValue, documentItem.ValueWithoutVat);
                vat.VatTotalValueWithVat = System.Decimal.Add(vat.VatTotalValueWithVat, System.Decimal.Add(documentItem.ValueWithoutVat, documentItem.Vat2Value ?? System.Decimal.Zero));
            }

            if (documentItem.Vat3Rate != null)
            {
                var vat = this._vatTotals.SingleOrDefault(x => x.VatType.Equals(VatType.TypeThree) && x.VatRate.Equals((decimal)documentItem.Vat3Rate));
                if (vat == null)
                {
                    vat = new VatTotal(VatType.TypeThree, (decimal)documentItem.Vat3Rate);
                    this._vatTotals.Add(vat);
                }

                vat.VatValue = System.Decimal.Add(vat.VatValue, documentItem.Vat3Value ?? System.Decimal.Zero);
                vat.VatTotalValue = System.Decimal.Add(vat.VatTotalValue, documentItem.ValueWithoutVat);
                vat.VatTotalValueWithVat = System.Decimal.Add(vat.VatTotalValueWithVat, System.Decimal.Add(documentItem.ValueWithoutVat, documentItem.Vat3Value ?? System.Decimal.Zero));
            }
        }

        /// <summary>
        /// In RECEIPT mode, VAT is recomputed once per bucket from that bucket's summed base
        /// instead of using the summed item VAT. In any other mode this method changes nothing.
        /// </summary>
        private void CalculateTotalVat()
        {
            decimal totalVat = new decimal();
            foreach (var vat in this._vatTotals)
            {
                decimal currentVat;
                if (this._pricingSettings.VatCalculationMode == RoundVATAs.RECEIPT)
                {
                    var vatRate = vat.VatRate;
                    if (this._pricingSettings.PricesIncludeVat)
                    {
                        var valueWithVat = vat.VatTotalValueWithVat;
                        // Extracts VAT from a gross amount: with a value of 121 and a rate of 21,
                        // 121 × 21 / (100 + 21) = 21, which leaves a net of 100.
                        currentVat = System.Decimal.Multiply(valueWithVat, vatRate);
                        currentVat = System.Decimal.Divide(currentVat, System.Decimal.Add(OneHunred, vatRate));
                        // VAT is rounded twice, first with DiscountsRounding and then with
                        // VatRounding, and the bucket stores the result of the second step.
                        currentVat = this._roundingTools.Round(currentVat, this._pricingSettings.DiscountsRounding);
                        currentVat = this._roundingTools.RoundVat(currentVat, this._pricingSettings.VatRounding);

                        vat.VatValue = currentVat;
                        vat.VatTotalValue = System.Decimal.Subtract(valueWithVat, currentVat);
                    }
                    else
                    {
                        var valueWithoutVat = vat.VatTotalValue;
                        // Adds VAT on top of a net amount: with a value of 100 and a rate of 21,
                        // 100 × 21 / 100 = 21, which gives a gross of 121.
                        currentVat = System.Decimal.Multiply(valueWithoutVat, vatRate);
                        currentVat = System.Decimal.Divide(currentVat, OneHunred);
                        currentVat = this._roundingTools.Round(currentVat, this._pricingSettings.DiscountsRounding);
                        currentVat = this._roundingTools.RoundVat(currentVat, this._pricingSettings.VatRounding);

                        vat.VatValue = currentVat;
                        vat.VatTotalValueWithVat = System.Decimal.Add(valueWithoutVat, currentVat);
                    }

                    // Adds up the buckets of all three VAT types.
                    totalVat = System.Decimal.Add(totalVat, currentVat);
                                   
                }
            }

            if (this._pricingSettings.VatCalculationMode == RoundVATAs.RECEIPT)
            {
                // The new total is the item net sum plus the recomputed VAT; the accumulated
                // TotalValue is discarded.
                this.TotalValue = System.Decimal.Add(this.TotalValueWithoutVat, totalVat);
            }
        }

        private void CalculateCentRounding()
        {
           decimal roundedtotalValue = this._roundingTools.RoundTotal(this.TotalValue, this._pricingSettings.CentsRounding);
           // The sign follows the rounding direction. For example, if RoundTotal turned 10.03 into
           // 10.05, the value would be 0.02; if it turned it into 10.00, the value would be -0.03.
           // TotalValue itself is left unrounded.
           this.CentRoundingValue = System.Decimal.Subtract(roundedtotalValue, this.TotalValue);

           if (this.CentRoundingValue.CompareTo(System.Decimal.Zero) != 0)
           {
                VatTotal vat;
                switch (this._pricingSettings.CentsRoundingForDirectSale)
                {
                    case CentRoundingForPP.OVAT:
                        vat = this._minimalVatLevel;
                        break;
                    case CentRoundingForPP.RECENTVAT:
                        vat = this._lastVatLevel;
                        break;
                    default:
                        vat = null;
                        break;
                }

                // If no bucket is chosen, or no type-one bucket exists, the cent difference shows
                // up only in CentRoundingValue.
                if (vat != null)
                {
                    var vatRate = vat.VatRate;
                    var valueWithVat = vat.VatTotalValueWithVat;

                    // The difference is added to the bucket's gross amount, and VAT is taken back
                    // out with the inclusive formula whatever PricesIncludeVat says. The bucket's
                    // net value is then gross minus the new VAT.
                    valueWithVat = System.Decimal.Add(valueWithVat, this.CentRoundingValue);
                    decimal currentVat = System.Decimal.Multiply(valueWithVat, vatRate);
                    currentVat = System.Decimal.Divide(currentVat, System.Decimal.Add(OneHunred, vatRate));
                    currentVat = this._roundingTools.Round(currentVat, this._pricingSettings.DiscountsRounding);
                    currentVat = this._roundingTools.RoundVat(currentVat, this._pricingSettings.VatRounding);

                    vat.VatValue = currentVat;
                    vat.VatTotalValueWithVat = valueWithVat;
                    vat.VatTotalValue = System.Decimal.Subtract(valueWithVat, currentVat);
                }
           }
        }

        private void EndPricesRounding()
        {
            // Every total and every bucket is rounded with the same EndPricesRounding mode, after
            // all other calculations are done.
            this.TotalValueWithoutVat = this._roundingTools.Round(this.TotalValueWithoutVat, this._pricingSettings.EndPricesRounding);
            this.TotalValueWithoutDiscountsAndVat = this._roundingTools.Round(this.TotalValueWithoutDiscountsAndVat, this._pricingSettings.EndPricesRounding);
            this.TotalValue = this._roundingTools.Round(this.TotalValue, this._pricingSettings.EndPricesRounding);
            this.CentRoundingValue = this._roundingTools.Round(this.CentRoundingValue, this._pricingSettings.EndPricesRounding);

            // Iterates over the copy that VatTotals returns, but because the copy holds the same
            // objects, the assignments below update the stored buckets.
            foreach (var vat in this.VatTotals)
            {
                vat.VatTotalValue = this._roundingTools.Round(vat.VatTotalValue, this._pricingSettings.EndPricesRounding);
                vat.VatTotalValueWithVat = this._roundingTools.Round(vat.VatTotalValueWithVat, this._pricingSettings.EndPricesRounding);
                vat.VatValue = this._roundingTools.Round(vat.VatValue, this._pricingSettings.EndPricesRounding);
            }
        }

        /// <summary>
        /// Divisor that turns a percentage rate into a fraction.
        /// </summary>
        private static readonly decimal OneHunred = 100M;
    }
}

/*
 * Computes up to three VAT amounts for a row price, one for each rate that is not null; a null
 * rate gives a null amount. When prices include VAT, each rate takes its share of the gross price
 * using the combined rate; otherwise each amount is a plain percentage of the net price. Each
 * amount is rounded three times in turn: with DiscountsRounding, with VatRounding through
 * RoundVat, and then with EndPricesRounding.
 */
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Documents
{
    internal class VatCalculator
    {
        private static readonly decimal OneHunred = 100m;

        internal static void RecalculateVat(PricingSettings pricingSettings, RoundingTools roundingTools, decimal rowPrice, decimal? vatRate, decimal? vat2Rate, decimal? vat3Rate, out decimal? vatValue, out decimal? vat2Value, out decimal? vat3Value)
        {
            // Null rates count as zero in the combined rate that the gross calculation divides by.
            var totalVatRate = vatRate.GetValueOrDefault(0) + vat2Rate.GetValueOrDefault(0) + vat3Rate.GetValueOrDefault(0);
            vatValue = null;
            if (vatRate != null)
            {
                vatValue = GetRoundedVatValueInMoney(pricingSettings, roundingTools, rowPrice, vatRate.Value, totalVatRate);
                vatValue = roundingTools.Round(vatValue.Value, pricingSettings.EndPricesRounding);
            }
            vat2Value = null;
            if (vat2Rate != null)
            {
                vat2Value = GetRoundedVatValueInMoney(pricingSettings, roundingTools, rowPrice, vat2Rate.Value, totalVatRate);
                vat2Value = roundingTools.Round(vat2Value.Value, pricingSettings.EndPricesRounding);
            }
            vat3Value = null;
            if (vat3Rate != null)
            {
                vat3Value = GetRoundedVatValueInMoney(pricingSettings, roundingTools, rowPrice, vat3Rate.Value, totalVatRate);
                vat3Value = roundingTools.Round(vat3Value.Value, pricingSettings.EndPricesRounding);
            }
        }

        private static decimal GetRoundedVatValueInMoney(PricingSettings pricingSettings, RoundingTools roundingTools, decimal rowPrice, decimal vatRate, decimal totalVatRate)
        {
            var vatValue = GetVatValueInMoney(pricingSettings, roundingTools, rowPrice, vatRate, totalVatRate);
            vatValue = roundingTools.RoundVat(vatValue, pricingSettings.VatRounding);
            return  vatValue;
        }

        private static decimal GetVatValueInMoney(PricingSettings pricingSettings, RoundingTools roundingTools, decimal rowPrice, decimal vatRate, decimal totalVatRate)
        {
            decimal vatValue;
            if (pricingSettings.PricesIncludeVat)
            {
                // For example, gross 128.00 with rates 20 and 8 gives 128 × 20 / 128 = 20.00 and
                // 128 × 8 / 128 = 8.00.
                vatValue =  rowPrice * (vatRate / (totalVatRate + OneHunred));
            }
            else
            {
                // For example, net 100.00 at rate 20 gives 20.00.
                vatValue = (rowPrice * vatRate) / OneHunred;
            }
            vatValue = roundingTools.Round(vatValue, pricingSettings.DiscountsRounding);
            return vatValue;
        }
    }
}

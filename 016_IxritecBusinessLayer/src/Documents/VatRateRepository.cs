/*
 * Looks up up to three VAT rates for a customer, product and document row, and computes the VAT
 * amounts for a row price. The constructor builds one PricingSettings instance from the global
 * Configuration. It also creates the RoundingTools. Both are reused by every GetVats call.
 * GetVatRates runs a single SQL query that resolves all three rates for the current date, taking
 * VAT exceptions into account. The three column expressions of that query are also exposed as
 * separate SQL fragments.
 */
using System;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents
{
    internal class VatRateRepository
    {
        /// <summary>
        /// Created once and shared by all GetVats calls.
        /// </summary>
        private readonly RoundingTools _roundingTools;

        private readonly PricingSettings _pricingSettings;

        /// <summary>
        /// Settings are copied from Configuration only here, so later configuration changes do not
        /// reach an existing instance.
        /// </summary>
        internal VatRateRepository()
        {
            _roundingTools = new RoundingTools();

            _pricingSettings = new PricingSettings();
            SetPricingSettings(_pricingSettings);
        }

        /// <summary>
        /// Returns a tuple of (vatRate1, vatRate2, vatRate3), in the order of the query's columns.
        /// </summary>
        internal Tuple<decimal?, decimal?, decimal?> GetVatRates(Customer customer, Product product, Codelists.CodelistItem documentItemType, string documentType)
        {
            // Date comparisons in the query use the date part of CurrentDateTime, so a VAT level
            // is valid on its ValidFrom and ValidTill days inclusive.
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(VatLevelsStatement, true,
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter("@customerId", customer.CustomerInternalId),
                new DbIntParameter("@productId", product.ProductInternalId),
                new DbStringParameter("@documentIntType", documentType),
                new DbIntParameter("@documentRowType", documentItemType?.CodelistItemInternalId)))
            {
                return new Tuple<decimal?, decimal?, decimal?>(reader.GetDecimalValue("vatRate1"), reader.GetDecimalValue("vatRate2"), reader.GetDecimalValue("vatRate3"));
            }
        }

        internal Tuple<decimal?, decimal?, decimal?> GetVats(decimal rowPrice, decimal? vatRate1, decimal? vatRate2, decimal? vatRate3)
        {
            // Delegates to VatCalculator with this instance's settings and rounding; the out
            // values are returned in the same order as the rates.
            VatCalculator.RecalculateVat(_pricingSettings, _roundingTools, rowPrice, vatRate1, vatRate2, vatRate3, out decimal? vat1, out decimal? vat2, out decimal? vat3);
            return new Tuple<decimal?, decimal?, decimal?>(vat1, vat2, vat3);
        }

        /// <summary>
        /// Maps configuration values onto the settings; the two switches convert the enum values
        /// into a number of decimal places.
        /// </summary>
        private void SetPricingSettings(PricingSettings pricingSettings)
        {
            pricingSettings.CentsRounding = Configuration.CentRounding;
            pricingSettings.CentsRoundingForDirectSale = Configuration.CentRoundingForPP;
            pricingSettings.DiscountCalculationMode = Configuration.CalculateAndRoundDiscounts;
            pricingSettings.PricesIncludeVat = Configuration.ProductPricesIncludeVAT;
            pricingSettings.VatCalculationMode = Configuration.RoundVATAs;
            pricingSettings.VatRounding = Configuration.RoundVATTo;

            // For example, RoundRowDiscounts.Two sets DiscountsRounding to 2. Enum values not
            // listed leave the field at its PricingSettings default.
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
            }

            // Same mapping as above, for end prices: No gives 0 and Four gives 4.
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
            }
        }

        /// <summary>
        /// One row per existing product. When either exception exists, all three rates are 0,
        /// except that rates 2 and 3 remain null when the customer has no CUS_VAT2 or CUS_VAT3.
        /// Without a CUS_VAT, rate 1 is the newest (highest VT_ID) currently valid level for the
        /// product's VAT class that has no customer VAT group set in any of the three columns. It
        /// is not wrapped in coalesce, so it is null when no such level exists. With a CUS_VAT,
        /// rate 1 is the newest valid level matching that group, or 0. For example, valid levels
        /// with VT_ID 5 and 9 give the value of VT_ID 9.
        /// </summary>
        private const string VatLevelsStatement = @"
         select 
         (case when Customer.CUS_VAT is null
               then case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null)
                         then 0 
                         else (select VatLevel.VT_Value 
                                 from VatLevel 
                                where VatLevel.PRD_VAT = Product.PRD_VAT 
                                  and coalesce(VatLevel.CUS_VAT, VatLevel.CUS_VAT2, VatLevel.CUS_VAT3) is null 
                                  and (   VatLevel.VT_ValidFrom is null 
                                       or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                  and (   VatLevel.VT_ValidTill is null 
                                       or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                order by VatLevel.VT_ID desc limit 1 
                              ) 
                    end 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null) 
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT = Customer.CUS_VAT 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end) as vatRate1,
                
         (case when Customer.CUS_VAT2 is null 
               then null 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null)  
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT2 = Customer.CUS_VAT2 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end) as vatRate2,
                
         (case when Customer.CUS_VAT3 is null 
               then null 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null) 
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT3 = Customer.CUS_VAT3 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end) as vatRate3
           from Product 
                join Customer
                  on Customer.CUS_ID = @customerId 
		          left join VATException 
                  on VATException.CUS_ID = Customer.CUS_ID
                 and VATException.PRD_ID = Product.PRD_ID
                left join VatExceptionDocumentRowType 
                  on VatExceptionDocumentRowType.ORD_IntType = @documentIntType
                 and VatExceptionDocumentRowType.ORDR_Type = @documentRowType
          where Product.PRD_ID = @productId ";

        internal const string VatLevel1Statement = @"
         (case when Customer.CUS_VAT is null
               then case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null)
                         then 0 
                         else (select VatLevel.VT_Value 
                                 from VatLevel 
                                where VatLevel.PRD_VAT = Product.PRD_VAT 
                                  and coalesce(VatLevel.CUS_VAT, VatLevel.CUS_VAT2, VatLevel.CUS_VAT3) is null 
                                  and (   VatLevel.VT_ValidFrom is null 
                                       or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                  and (   VatLevel.VT_ValidTill is null 
                                       or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                order by VatLevel.VT_ID desc limit 1 
                              ) 
                    end 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null) 
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT = Customer.CUS_VAT 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end)";

        /// <summary>
        /// Same expression as the vatRate2 column: null without a CUS_VAT2, otherwise 0 on an
        /// exception or when no valid level matches.
        /// </summary>
        internal const string VatLevel2Statement = @"
         (case when Customer.CUS_VAT2 is null 
               then null 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null)  
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT2 = Customer.CUS_VAT2 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end)";

        /// <summary>
        /// Same expression as the vatRate3 column, with the same null, exception and default-0
        /// rules, based on CUS_VAT3.
        /// </summary>
        internal const string VatLevel3Statement = @"
         (case when Customer.CUS_VAT3 is null 
               then null 
               else case when (VatException.PRD_ID is not null or VatExceptionDocumentRowType.ORDR_Type is not null) 
                         then 0 
                         else coalesce((select VatLevel.VT_Value 
                                          from VatLevel 
                                         where VatLevel.PRD_VAT = Product.PRD_VAT 
                                           and VatLevel.CUS_VAT3 = Customer.CUS_VAT3 
                                           and (   VatLevel.VT_ValidFrom is null 
                                                or date(VatLevel.VT_ValidFrom) <= date(@currentDateTime)) 
                                           and (   VatLevel.VT_ValidTill is null 
                                                or date(VatLevel.VT_ValidTill) >= date(@currentDateTime)) 
                                         order by VatLevel.VT_ID desc limit 1), 
                                       0) 
                    end 
         end)";
    }
}

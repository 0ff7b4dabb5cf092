/*
 * Holds one VAT type and rate, fixed at construction, together with settable amounts for that
 * rate: its VAT value, a total value and a total with VAT.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Documents
{
    internal class VatTotal
    {
        internal VatTotal(VatType vatType, decimal vatRate)
        {
            VatType = vatType;
            VatRate = vatRate;
        }

        internal VatType VatType { get; private set; }

        internal decimal VatRate { get; private set; }

        internal decimal VatValue { get; set; }

        internal decimal VatTotalValue { get; set; }

        internal decimal VatTotalValueWithVat { get; set; }
    }
}

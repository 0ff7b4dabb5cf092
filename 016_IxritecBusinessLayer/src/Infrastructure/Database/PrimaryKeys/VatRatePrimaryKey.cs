/*
 * Key made of a VAT type string and a decimal rate identifier; the string may be null, since
 * nothing checks it.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    public struct VatRatePrimaryKey
    {
        internal VatRatePrimaryKey(string vatType, decimal vatRateIdentifier) : this()
        {
            VatType = vatType;
            VatRateIdentifier = vatRateIdentifier;
        }

        public string VatType { get; set; }

        public decimal VatRateIdentifier { get; set; }
    }
}

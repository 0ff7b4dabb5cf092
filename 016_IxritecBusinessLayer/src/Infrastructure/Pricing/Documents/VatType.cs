/*
 * Three VAT kinds numbered 0 to 2; TypeOne is the default.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Documents
{
    internal enum VatType
    {
        TypeOne = 0,
        TypeTwo,
        TypeThree,
    }
}

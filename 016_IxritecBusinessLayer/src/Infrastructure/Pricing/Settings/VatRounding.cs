/*
 * Internal enums for cent and VAT rounding settings. RoundVATTo repeats CentRounding's members
 * except HALFTWODD.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Settings
{
    internal enum CentRounding
    {
        NODD,
        HALFONEDD,
        ONEDD,
        HALFTWODD,
        TWODD,
        FOURDD
    }

    internal enum CentRoundingForPP
    {
        NONE,
        OVAT,
        RECENTVAT
    }

    internal enum RoundVATAs
    {
        ROW,
        RECEIPT
    }

    internal enum RoundVATTo
    {
        NODD,
        HALFONEDD,
        ONEDD,
        /// <summary>
        /// TWODD is 3 here but 4 in CentRounding, so converting between the two enums by integer
        /// value mismatches from this member on.
        /// </summary>
        TWODD,
        FOURDD
    }
}

/*
 * Rounds money values, with every mode using AwayFromZero for midpoints. RoundVat chooses its
 * precision from RoundVATTo and RoundTotal chooses it from CentRounding. The half modes snap to
 * steps of 0.5 or 0.05 by scaling, rounding to an integer and scaling back. Any enum value not
 * handled returns the input unrounded. Round applies the same midpoint rule with a caller-given
 * number of decimals.
 */
using System;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Settings
{
    /// <summary>
    /// Tool class for rounding
    /// </summary>
    class RoundingTools
    {
        private readonly static decimal Two = 2;
        private readonly static decimal Twenty = 20;
        private readonly MidpointRounding _midpointRounding;


        internal RoundingTools()
        {
            // Midpoints go away from zero rather than to the even digit, e.g. 2.345 at two
            // decimals gives 2.35, not 2.34.
            _midpointRounding = MidpointRounding.AwayFromZero;
        }

        /// <summary>
        /// Round VAT value
        /// </summary>
        /// <param name="vatValueInMoney">VAT value in money</param>
        /// <param name="roundVatTo">Round accuracy</param>
        /// <returns>Rounded VAT value</returns>
        internal decimal RoundVat(decimal vatValueInMoney, RoundVATTo roundVatTo)
        {
            switch (roundVatTo)
            {
                case RoundVATTo.FOURDD:
                    return Math.Round(vatValueInMoney, 4, _midpointRounding);
                case RoundVATTo.TWODD:
                    return Math.Round(vatValueInMoney, 2, _midpointRounding);
                case RoundVATTo.ONEDD:
                    return Math.Round(vatValueInMoney, 1, _midpointRounding);
                // Doubling, rounding to an integer and halving gives the nearest 0.5: 12.26 gives
                // 24.52, then 25, then 12.5.
                case RoundVATTo.HALFONEDD:
                    {
                        decimal x = decimal.Multiply(vatValueInMoney, Two);
                        x = Math.Round(x, 0, _midpointRounding);
                        x = decimal.Divide(x, Two);
                        // An integer divided by two has at most one decimal, so this leaves the
                        // value unchanged.
                        x = Math.Round(x, 1, _midpointRounding);
                        return x;
                    }
                case RoundVATTo.NODD:
                    return Math.Round(vatValueInMoney, 0, _midpointRounding);
                // The value passes through unrounded.
                default:
                    return vatValueInMoney;
            }
        }

        /// <summary>
        /// Rounding of the total order line value
        /// </summary>
        internal decimal RoundTotal(decimal vatValueInMoney, CentRounding centRounding)
        {
            switch (centRounding)
            {
                case CentRounding.FOURDD:
                    return Math.Round(vatValueInMoney, 4, _midpointRounding);
                case CentRounding.TWODD:
                    return Math.Round(vatValueInMoney, 2, _midpointRounding);
                // Scaling by 20 gives the nearest 0.05: 3.17 gives 63.4, then 63, then 3.15; 3.175
                // gives 63.5, then 64, then 3.20.
                case CentRounding.HALFTWODD:
                    {
                        decimal x = decimal.Multiply(vatValueInMoney, Twenty);
                        x = Math.Round(x, 0, _midpointRounding);
                        x = decimal.Divide(x, Twenty);
                        // An integer divided by 20 has at most two decimals, so this leaves the
                        // value unchanged.
                        x = Math.Round(x, 2, _midpointRounding);
                        return x;
                    }
                case CentRounding.ONEDD:
                    return Math.Round(vatValueInMoney, 1, _midpointRounding);
                case CentRounding.HALFONEDD:
                    {
                        decimal x = decimal.Multiply(vatValueInMoney, Two);
                        x = Math.Round(x, 0, _midpointRounding);
                        x = decimal.Divide(x, Two);
                        x = Math.Round(x, 1, _midpointRounding);
                        return x;
                    }
                case CentRounding.NODD:
                    return Math.Round(vatValueInMoney, 0, _midpointRounding);
                default:
                    return vatValueInMoney;
            }
        }

        /// <summary>
        /// Round any decimal value
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="decimals">Round accuracy</param>
        internal decimal Round(decimal value, int decimals)
        {
            // Math.Round throws ArgumentOutOfRangeException unless decimals is between 0 and 28.
            return Math.Round(value, decimals, _midpointRounding);
        }
    }
}

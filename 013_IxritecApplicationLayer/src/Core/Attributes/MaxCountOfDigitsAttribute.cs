/*
 * Sets how many characters before the decimal separator CheckValue accepts in a decimal property's
 * text.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    public class MaxCountOfDigitsAttribute : Attribute
    {
        public MaxCountOfDigitsAttribute(int maxCountOfDigits)
        {
            MaxCountOfDigits = maxCountOfDigits;
        }
        public int MaxCountOfDigits { get; private set; }
    }
}

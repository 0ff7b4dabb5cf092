/*
 * Sets how many characters after the decimal separator CheckValue accepts in a decimal property's
 * text.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    public class MaxCountOfDecimalPlacesAttribute : Attribute
    {
        public MaxCountOfDecimalPlacesAttribute(int maxCountOfDecimalPlaces)
        {
            MaxCountOfDecimalPlaces = maxCountOfDecimalPlaces;
        }
        public int MaxCountOfDecimalPlaces { get; private set; }
    }
}

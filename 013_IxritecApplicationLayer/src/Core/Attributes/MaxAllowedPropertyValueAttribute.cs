/*
 * Holds an upper bound that CheckValue compares property values against. The string constructor
 * stores null when decimal.TryParse fails under the current culture, which leaves the property
 * without a maximum. The numeric overloads convert their argument to decimal.
 */
using System;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    public class MaxAllowedPropertyValueAttribute : Attribute
    {
        public MaxAllowedPropertyValueAttribute(string maxAllowedValue)
        {
            MaxAllowedValue = decimal.TryParse(maxAllowedValue, out var allowedValue) ? allowedValue : (decimal?)null;
        }
        public MaxAllowedPropertyValueAttribute(decimal maxAllowedValue) { MaxAllowedValue = maxAllowedValue; }
        public MaxAllowedPropertyValueAttribute(double maxAllowedValue) { MaxAllowedValue = (decimal)maxAllowedValue; }
        public MaxAllowedPropertyValueAttribute(int maxAllowedValue) { MaxAllowedValue = (decimal)maxAllowedValue; }

        public decimal? MaxAllowedValue { get; private set; }
    }
}

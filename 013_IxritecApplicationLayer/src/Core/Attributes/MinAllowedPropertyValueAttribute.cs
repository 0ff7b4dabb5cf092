/*
 * Holds a lower bound parsed from text for CheckValue. Text that fails decimal parsing gives null,
 * so that property's minimum is skipped.
 */
using System;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    public class MinAllowedPropertyValueAttribute : Attribute
    {
        public MinAllowedPropertyValueAttribute(string minAllowedValue)
        {
            MinAllowedValue = decimal.TryParse(minAllowedValue, out var allowedValue) ? allowedValue : (decimal?)null;
        }
        

        public decimal? MinAllowedValue { get; private set; }
    }
}

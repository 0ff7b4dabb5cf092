/*
 * Holds one minimum per method parameter, indexed by parameter position. Each string is parsed as
 * a decimal, and an unparsable entry becomes null, which CheckValue treats as no minimum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    public class MinAllowedMethodParameterValueAttribute : Attribute
    {
        public MinAllowedMethodParameterValueAttribute(params string[] minAllowedValues)
        {
            MinAllowedValues = minAllowedValues.Select(x => decimal.TryParse(x, out var allowedValue) ? allowedValue : (decimal?)null);
        }

        public IEnumerable<decimal?> MinAllowedValues { get; private set; }
    }
}

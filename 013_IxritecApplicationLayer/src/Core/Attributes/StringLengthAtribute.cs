/*
 * Sets the maximum string length that CheckValue accepts for a property; longer strings throw
 * ArgumentException.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    public class StringLengthAtribute : Attribute
    {
        public StringLengthAtribute(int maxStringLength)
        {
            StringLength = maxStringLength;
        }
        public int StringLength { get; private set; }
    }
}

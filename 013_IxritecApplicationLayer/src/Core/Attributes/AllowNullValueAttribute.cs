/*
 * Declares whether a property accepts null; only CheckValue's nullable decimal check reads it.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    public class AllowNullValueAttribute : Attribute
    {
        public AllowNullValueAttribute(bool allowNullValue)
        {
            AllowNullValue = allowNullValue;
        }
        public bool AllowNullValue { get; private set; }
    }
}

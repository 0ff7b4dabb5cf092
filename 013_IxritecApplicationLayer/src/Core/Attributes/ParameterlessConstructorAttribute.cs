/*
 * Marker attribute with no data that the compiler permits only on constructors.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Constructor)]
    public class ParameterlessConstructorAttribute : Attribute
    {
        public ParameterlessConstructorAttribute()
        {
        }
    }
}

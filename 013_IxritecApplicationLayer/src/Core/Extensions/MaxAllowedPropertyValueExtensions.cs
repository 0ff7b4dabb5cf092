using System;
using System.Reflection;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Core.Extensions
{
    /// <summary>
    /// Reads the limit that <see cref="MaxAllowedPropertyValueAttribute"/> puts on a property, so
    /// callers check against the same value the property setter uses.
    /// </summary>
    internal static class MaxAllowedPropertyValueExtensions
    {
        internal static T GetPropertyMaxAllowedValue<T>(this object item, string propertyName)
        {
            var attribute = item.GetType().GetRuntimeProperty(propertyName).GetCustomAttribute<MaxAllowedPropertyValueAttribute>(true);

            return (T)Convert.ChangeType(attribute.MaxAllowedValue.Value, typeof(T));
        }
    }
}

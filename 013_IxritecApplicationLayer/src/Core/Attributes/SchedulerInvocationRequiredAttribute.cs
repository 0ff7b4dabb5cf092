/*
 * Marker for methods and properties; Inherited = false keeps it off derived classes' overriding
 * members.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false)]
    public class SchedulerInvocationRequiredAttribute : Attribute
    {
        public SchedulerInvocationRequiredAttribute()
        {
        }
    }
}

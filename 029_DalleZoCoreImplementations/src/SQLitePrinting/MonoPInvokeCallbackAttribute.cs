/*
 * A method-only marker attribute whose Type argument is discarded; it is compiled in only when
 * MONOTOUCH or FULL_AOT_RUNTIME is defined.
 */
using System;
using System.Diagnostics;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    [Conditional("MONOTOUCH"), Conditional("FULL_AOT_RUNTIME"),
    AttributeUsage (AttributeTargets.Method)]
    sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type t) { }
    }
}

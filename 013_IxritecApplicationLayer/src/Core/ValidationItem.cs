/*
 * Pairs a ValidationResultType with an enum value T that identifies the validated item.
 */
using System;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core
{
    public class ValidationItem<T> where T : struct, Enum
    {
        public ValidationResultType Type { get; set; }
        public T Identification { get; set; }
    }
}

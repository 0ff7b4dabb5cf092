/*
 * Read-only record of a codelist activity type with its duration and an overridden flag; its
 * internal constructor means only this assembly creates instances.
 */
using System;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerActivityType
    {
        internal CustomerActivityType(CodelistItem type, int duration, bool isOverridden)
        {
            Type = type;
            Duration = duration;
            IsOverridden = isOverridden;
        }

        public CodelistItem Type { get; }
        public int Duration { get; }
        public bool IsOverridden { get; }
    }
}

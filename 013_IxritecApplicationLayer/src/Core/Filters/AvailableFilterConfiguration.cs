/*
 * Describes one filter a user can choose, with its type, display name, pinned flag and last-used
 * flag. InternalId returns the object's hash code.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Filters
{
    public class AvailableFilterConfiguration<TType>
    {
        public TType Type { get; set; }

        public string Name { get; set; }

        public bool IsPinned { get; set; }

        public bool LastUsed { get; set; }

        public int InternalId { get { return GetHashCode(); } }
    }
}

/*
 * Turns stored priority text back into an SLAPriority value by matching it, ignoring case, against
 * the two texts in a fixed table.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Monitorings
{
    internal class SLAPriorityToDbValueConverter
    {
        private static readonly Dictionary<SLAPriority, string> Items = new Dictionary<SLAPriority, string>()
        {
            { SLAPriority.High, High },
            { SLAPriority.Low, Low }
        };

        private const string High = "High priority";
        private const string Low = "Low priority";

        internal SLAPriority Convert(string priority)
        {
            // Text that matches neither entry, null included, makes First throw.
            return Items.First(x => string.Compare(priority, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}

/*
 * Copies a business-layer range's minimum and maximum once, at construction, into properties that
 * application-layer callers can read but not set.
 */
namespace Ixritec.ApplicationLayer.Infrastructure
{
    /// <summary>
    /// Application-layer view of a business-layer range.
    /// </summary>
    public class Range<TValue>
    {
        internal Range(BusinessLayer.Infrastructure.Range<TValue> range)
        {
            Minimum = range.Minimum;
            Maximum = range.Maximum;
        }

        public TValue Minimum { get; private set; }

        public TValue Maximum { get; private set; }
    }
}

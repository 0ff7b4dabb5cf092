/*
 * Pair of bounds of any type, set only in the constructor. Nothing checks that Minimum does not
 * exceed Maximum.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public class Range<TValue>
    {
        public Range(TValue minimum, TValue maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public TValue Minimum { get; private set; }

        public TValue Maximum { get; private set; }
    }
}

/*
 * Pairs a Statistic with a PinnedLocation; both properties remain publicly settable after
 * construction.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public class PinnedEventArgs
    {        
        public PinnedEventArgs(Statistic statistic, PinnedLocation location)
        {
            this.Statistic = statistic;
            this.Location = location;
        }

        public PinnedLocation Location { get; set; }
        public Statistic Statistic { get; set; }
    }
}

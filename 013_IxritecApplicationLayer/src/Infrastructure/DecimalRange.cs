namespace Ixritec.ApplicationLayer.Infrastructure
{
    /// <summary>
    /// Application-layer view of a business-layer decimal range; IsPercentage tells whether the
    /// bounds are percentages or amounts.
    /// </summary>
    public class DecimalRange
    {
        private readonly BusinessLayer.Infrastructure.DecimalRange _range;

        internal DecimalRange(BusinessLayer.Infrastructure.DecimalRange range, bool isPercentage)
        {
            _range = range;
            IsPercentage = isPercentage;
        }

        public decimal? Minimum => _range.Minimum;

        public decimal? Maximum => _range.Maximum;

        public bool IsPercentage { get; private set; }

        public bool IsInRange(decimal? value)
        {
            return _range.IsInRange(value);
        }
    }
}

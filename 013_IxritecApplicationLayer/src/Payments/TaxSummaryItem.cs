/*
 * One line of a tax summary: a tax level, its label, the rate and an accumulated amount. Value has
 * an internal setter so TaxSummaryRepository can add to a line, while the rate is fixed at
 * construction.
 */
namespace Ixritec.ApplicationLayer.Payments
{
    public class TaxSummaryItem
    {
        private readonly decimal _percentageValue;

        internal TaxSummaryItem(int level, string name, decimal percentageValue, decimal value)
        {
            Level = level;
            Name = name;
            _percentageValue = percentageValue;
            Value = value;
        }

        public decimal Value { get; internal set; }

        public decimal PercentageValue
        {
            get { return _percentageValue; }
        }

        public string Name { get; internal set; }

        internal int Level { get; set; }
    }
}

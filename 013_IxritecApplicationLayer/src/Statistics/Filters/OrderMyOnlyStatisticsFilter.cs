/*
 * Boolean order my-only filter that offers true and false, with true selected at construction.
 */
namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class OrderMyOnlyStatisticsFilter : StatisticsFilterOneFromManyFilter<bool>
    {
        public OrderMyOnlyStatisticsFilter()
            : base(StatisticsFilterType.OrderMyOnly, new []{true,false}, GetIsActive)
        {
            Value = true;
        }

        private static bool GetIsActive(bool b)
        {
            return b;
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, bool value)
        {
            settings.SetOrderMyOnly(value);

            // Returning the flag itself makes true active and false inactive, as GetIsActive does.
            return value;
        }
    }
}

/*
 * Offers true and false as the two choices for the mandatory flag of tasks. The chosen value is
 * stored as given, and a null choice counts as no active filter.
 */
namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class TaskMandatoryStatisticsFilter : StatisticsFilterOneFromManyFilter<bool?>
    {
        internal TaskMandatoryStatisticsFilter()
            : base(StatisticsFilterType.TaskMandatory, new bool?[] { true, false }, GetIsActive)
        { }

        internal override bool SetFilter(StatisticsFilterSettings settings, bool? value)
        {
            settings.SetTaskMandatory(value);
            return value.HasValue;
        }

        private static bool GetIsActive(bool? value)
        {
            return value.HasValue;
        }
    }
}

/*
 * A single-select filter on validation status with three choices. All leaves products unfiltered,
 * while the other two each call FilterMonitoringProductsByValidationStatus with a different pair
 * of flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringProductValidationStatusFilter : EditableMonitoringProductOneFromManyFilter<FilterValidationStatus>
	{
		internal EditableMonitoringProductValidationStatusFilter()
            : base(EditableMonitoringProductFilterType.ValidationStatus, FilterQuestionStatusValues, GetIsActive, SetFilter)
		{
		}

		internal override bool HasAvailableItems => AvailableValues.Any();

        private static IEnumerable<FilterValidationStatus> FilterQuestionStatusValues
            => new List<FilterValidationStatus>
            {
                FilterValidationStatus.All,
                FilterValidationStatus.ErrorOnly,
                FilterValidationStatus.ErrorAndWarning
            };

        /// <summary>
        /// Keeping All inactive lets the base SetFilter skip the builder entirely for that choice.
        /// </summary>
        private static bool GetIsActive(FilterValidationStatus filterQuestionStatus)
            => filterQuestionStatus != FilterValidationStatus.All;

        private static Task SetFilter(MonitoringProductCollectionFilterBuilder filter, FilterValidationStatus filterQuestionStatus)
		{
            // ErrorOnly passes (false, true) and ErrorAndWarning passes (true, true), so only the
            // first flag differs between the two options.
            switch (filterQuestionStatus)
            {
                case FilterValidationStatus.ErrorOnly:
                    filter.FilterMonitoringProductsByValidationStatus(false, true);
                    break;
                case FilterValidationStatus.ErrorAndWarning:
                    filter.FilterMonitoringProductsByValidationStatus(true, true);
                    break;
            }

            return Task.FromResult(0);
		}
	}
}

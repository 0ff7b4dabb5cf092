/*
 * A multi-select filter over three question statuses that maps the chosen combination onto a
 * single MonitoringProductAnswerStatus condition on the builder. One status maps to its exact
 * counterpart. Two statuses map to a condition chosen by the status left out. Selecting all three
 * adds no condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class EditableMonitoringProductQuestionStatusFilter : EditableMonitoringProductManyFromManyFilter<FilterQuestionStatus>
	{
		internal EditableMonitoringProductQuestionStatusFilter() 
            : base(EditableMonitoringProductFilterType.QuestionStatus, FilterQuestionStatusValues, SetFilter)
		{
		}

		internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// A new list is built on each access, but the base keeps the one instance passed at
        /// construction.
        /// </summary>
        private static IEnumerable<FilterQuestionStatus> FilterQuestionStatusValues
			=> new List<FilterQuestionStatus>
			{
				FilterQuestionStatus.Answered,
				FilterQuestionStatus.PartiallyAnswered,
				FilterQuestionStatus.NotAnswered
			};

		private static Task SetFilter(MonitoringProductCollectionFilterBuilder filter, IEnumerable<FilterQuestionStatus> filterQuestionStatuses)
		{
			// The HashSet drops duplicates, so a Value holding Answered twice still counts as one
			// status.
			var filterQuestionStatusesHashSet = new HashSet<FilterQuestionStatus>(filterQuestionStatuses);

			if (filterQuestionStatusesHashSet.Count == 1)
			{
				if (filterQuestionStatusesHashSet.First() == FilterQuestionStatus.Answered)
				{
					filter.FilterMonitoringProductsByAnsweredStatus(MonitoringProductAnswerStatus.AllAnsweredQuestions);
				}
				else if (filterQuestionStatusesHashSet.First() == FilterQuestionStatus.PartiallyAnswered)
				{
					filter.FilterMonitoringProductsByAnsweredStatus(MonitoringProductAnswerStatus.PartiallyAnsweredQuestions);
				}
				else if (filterQuestionStatusesHashSet.First() == FilterQuestionStatus.NotAnswered)
				{
					filter.FilterMonitoringProductsByAnsweredStatus(MonitoringProductAnswerStatus.NoAnsweredQuestions);
				}
			}
			else if (filterQuestionStatusesHashSet.Count == 2)
			{
				if (!filterQuestionStatusesHashSet.Contains(FilterQuestionStatus.Answered))
				{
					filter.FilterMonitoringProductsByAnsweredStatus(MonitoringProductAnswerStatus.AtLeastOneNotAnsweredQuestion);
				}
				else if (!filterQuestionStatusesHashSet.Contains(FilterQuestionStatus.PartiallyAnswered))
				{
					filter.FilterMonitoringProductsByAnsweredStatus(MonitoringProductAnswerStatus.WithoutPartiallyAnsweredQuestions);
				}
				else if (!filterQuestionStatusesHashSet.Contains(FilterQuestionStatus.NotAnswered))
				{
					filter.FilterMonitoringProductsByAnsweredStatus(MonitoringProductAnswerStatus.AtLeastOneAnsweredQuestion);
				}
			}

			// Three statuses fall through with no condition added, yet the base SetFilter still
			// reports a change because the list was non-empty.
			return Task.FromResult(0);
		}
	}
}

/*
 * Builds the related-monitoring product filter for an order draft from the current customer
 * activity's monitoring answers, topped up with answers from one earlier activity.
 * GetRelatedMonitoringFilterItems first finds that earlier activity. It then turns each activity's
 * answers into MonitoringFilterAnswerItem entries keyed by monitoring id, so a monitoring answered
 * now keeps its current answer. Answers come from the current user's MonitoringAnswers collection,
 * which is reloaded with sales team, customer or activity conditions on each query. Each answer
 * item carries only its logical, out-of-stock and distribution questions.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.ApplicationLayer.Documents.Orders.Filters;
    using Ixritec.ApplicationLayer.Monitorings;
    using Ixritec.ApplicationLayer.Monitorings.Questions;
    using Ixritec.BusinessLayer.Activities;
    using BlMonitorings = Ixritec.BusinessLayer.Monitorings;
    using DistributionMonitoringQuestionBl = Ixritec.BusinessLayer.Monitorings.DistributionMonitoringQuestion;
    using LogicalMonitoringQuestionBl = Ixritec.BusinessLayer.Monitorings.LogicalMonitoringQuestion;
    using OutOfStockMonitoringQuestionBl = Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringQuestion;

    /// <summary>
    /// Related monitoring type is used to specify monitoring filter in order configuration
    /// </summary>
    internal class MonitoringProductFilterType : ConfigurationProductFilterType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MonitoringProductFilterType"/> class.
        /// </summary>
        internal MonitoringProductFilterType()
            : base("RelatedMonitoring")
        {
        }

        /// <summary>
        /// Registered as RelatedMonitoring; the answer items come from the draft and the session's
        /// current activity, and filterParameter plays no part.
        /// </summary>
        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            return new MonitoringProductFilter(this.GetRelatedMonitoringFilterItems(editableOrderDraft));
        }

        private IEnumerable<MonitoringFilterAnswerItem> GetRelatedMonitoringFilterItems(EditableOrderDraft editableOrderDraft)
        {
            // Resolved before the current answers are read; it is null when the search finds no
            // qualifying answer.
            var lastPreviousActivity = this.GetLastPreviousActivityWithMonitoringAnswers(editableOrderDraft);
            // With no current customer activity the null-conditional passes null, so
            // GetMonitoringsForActivity returns an empty list and only historical answers remain.
            var currentMonitoringAnswers = this.GetMonitoringsForActivity(editableOrderDraft, ApplicationSessionContext.Instance.CurrentCustomerActivity?.CustomerActivityBl);
            // ToDictionary throws if the current activity holds two answers with the same
            // MonitoringId.
            var monitoringAnswersDictionary = currentMonitoringAnswers.ToDictionary(x => x.MonitoringId);

            // Historical answers only fill gaps. If the current activity answered monitorings A
            // and C and the earlier one A and B, the result holds current A, current C and
            // historical B.
            foreach (var historicalMonitoringAnswer in this.GetMonitoringsForActivity(editableOrderDraft, lastPreviousActivity))
            {
                if (!monitoringAnswersDictionary.ContainsKey(historicalMonitoringAnswer.MonitoringId))
                {
                    monitoringAnswersDictionary.Add(historicalMonitoringAnswer.MonitoringId, historicalMonitoringAnswer);
                }
            }

            return monitoringAnswersDictionary.Values.ToArray();
        }

        /// <summary>
        /// Turns each stored answer of the activity into a filter item stamped with the activity's
        /// start, then sorts by MonitoringName; a null activity gives an empty list.
        /// </summary>
        private List<MonitoringFilterAnswerItem> GetMonitoringsForActivity(EditableOrderDraft editableOrderDraft, CustomerActivity activity)
        {
            var monitoringAnswers = new List<MonitoringFilterAnswerItem>();
            if (activity != null)
            {
                var customer = activity.Customer;
                foreach (var answer in this.GetHistoricalMonitoringAnswersForActivity(activity, editableOrderDraft))
                {
                    var monitoringDefinitionBl = answer.MonitoringDefinition;
                    var monitoringDefinition = new MonitoringDefinition(monitoringDefinitionBl, customer);

                    // Create historical monitoring answer instance
                    var historicalMonitoringAnswer = new HistoricalMonitoringAnswer(answer, monitoringDefinition);

                    // Each question item built here is paired with this historical answer.
                    var monitoringQuestions = GetQuestions(monitoringDefinitionBl, historicalMonitoringAnswer);

                    monitoringAnswers.Add(new MonitoringFilterAnswerItem(historicalMonitoringAnswer, monitoringQuestions, (DateTime)activity.Start));
                }
            }

            return monitoringAnswers.OrderBy(x => x.MonitoringName).ToList();
        }

        /// <summary>
        /// Creates one application-layer question per qualifying business-layer question, picking
        /// the wrapper class from DataType and casting to the matching business-layer subtype. The
        /// switch has no default, but GetMonitoringBoolQuestions already limits input to the three
        /// handled data types.
        /// </summary>
        private static List<MonitoringFilterQuestionItem> GetQuestions(BlMonitorings.MonitoringDefinition monitoringDefinition, HistoricalMonitoringAnswer answer)
        {
            var monitoringQuestions = new List<MonitoringFilterQuestionItem>();
            foreach (var monitoringQuestion in GetMonitoringBoolQuestions(monitoringDefinition))
            {
                switch (monitoringQuestion.DataType)
                {
                    // Create question instances for monitoring boolean questions
                    // and add it in collection along with its answer
                    case BlMonitorings.MonitoringQuestionDataType.Logical:
                        var logicalQuestion = new LogicalMonitoringQuestion((LogicalMonitoringQuestionBl)monitoringQuestion);
                        monitoringQuestions.Add(new MonitoringFilterQuestionItem(answer, logicalQuestion));
                        break;
                    case BlMonitorings.MonitoringQuestionDataType.OutOfStock:
                        var outOfStockQuestion = new OutOfStockMonitoringQuestion((OutOfStockMonitoringQuestionBl)monitoringQuestion);
                        monitoringQuestions.Add(new MonitoringFilterQuestionItem(answer, outOfStockQuestion));
                        break;
                    case BlMonitorings.MonitoringQuestionDataType.Distribution:
                        var distributionQuestion = new DistributionMonitoringQuestion((DistributionMonitoringQuestionBl)monitoringQuestion);
                        monitoringQuestions.Add(new MonitoringFilterQuestionItem(answer, distributionQuestion));
                        break;
                }
            }

            return monitoringQuestions;
        }

        private static IEnumerable<BlMonitorings.MonitoringQuestion> GetMonitoringBoolQuestions(BlMonitorings.MonitoringDefinition monitoringDefinition)
        {
            // Questions are loaded on first use only; an already loaded collection is reused as it
            // is.
            if (!monitoringDefinition.MonitoringQuestions.IsLoaded)
            {
                monitoringDefinition.MonitoringQuestions.LoadItems();
            }

            // Keeps entries whose Type is Question and whose DataType is Logical, OutOfStock or
            // Distribution.
            return monitoringDefinition.MonitoringQuestions.Where(x => x.Type == BlMonitorings.MonitoringQuestionType.Question && (x.DataType == BlMonitorings.MonitoringQuestionDataType.Logical || x.DataType == BlMonitorings.MonitoringQuestionDataType.OutOfStock || x.DataType == BlMonitorings.MonitoringQuestionDataType.Distribution));
        }

        /// <summary>
        /// Loads the current user's answers limited to the given activity and the draft's sales
        /// team, and returns the loaded collection object itself rather than a separate copy.
        /// </summary>
        private IEnumerable<BlMonitorings.HistoricalMonitoringAnswer> GetHistoricalMonitoringAnswersForActivity(CustomerActivity activity, EditableOrderDraft editableOrderDraft)
        {
            var monitoringAnswers = ApplicationSessionContext.Instance.CurrentUser.BlUser.MonitoringAnswers;
            BlMonitorings.HistoricalMonitoringAnswerCollectionFilterBuilder filter = new BlMonitorings.HistoricalMonitoringAnswerCollectionFilterBuilder();
            filter.FilterMonitoringAnswersFilledOn(activity);
            filter.FilterMonitoringAnswersFilledForSalesTeams(new[] { editableOrderDraft.SalesTeam });
            monitoringAnswers.LoadItems(filter);
            return monitoringAnswers;
        }

        /// <summary>
        /// Loads the current user's answers for the draft's sales team and customer and picks the
        /// activity of the first answer, in the collection's order, that is not the current
        /// activity. Returns null when there is none.
        /// </summary>
        private CustomerActivity GetLastPreviousActivityWithMonitoringAnswers(EditableOrderDraft editableOrderDraft)
        {
            var currentActivity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
            var monitoringAnswers = ApplicationSessionContext.Instance.CurrentUser.BlUser.MonitoringAnswers;
            BlMonitorings.HistoricalMonitoringAnswerCollectionFilterBuilder filter = new BlMonitorings.HistoricalMonitoringAnswerCollectionFilterBuilder();
            filter.FilterMonitoringAnswersFilledForSalesTeams(new[] { editableOrderDraft.SalesTeam });
            filter.FilterMonitoringAnswersFilledForCustomers(new[] { editableOrderDraft.Customer });
            monitoringAnswers.LoadItems(filter);

            // Without a current activity nothing needs excluding, so the first loaded answer is
            // taken.
            var currentActivityMonitoringAnswers = (currentActivity != null) ? monitoringAnswers.FirstOrDefault(x => x.Activity.ActivityInternalId != currentActivity.ActivityInternalId) : monitoringAnswers.FirstOrDefault();
            CustomerActivity currentActivityCopy = null;

            if (currentActivityMonitoringAnswers != null)
            {
                currentActivityCopy = currentActivityMonitoringAnswers.Activity;
            }

            return currentActivityCopy;
        }
    }
}

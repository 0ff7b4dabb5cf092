namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using System.Collections.Generic;
    using System.Linq;

    using Ixritec.ApplicationLayer.BookingSheets.Definition;
    using Ixritec.ApplicationLayer.Core.Presenters;
    using Ixritec.ApplicationLayer.Forms;
    using Ixritec.ApplicationLayer.Infrastructure;
    using Ixritec.ApplicationLayer.Monitorings;
    using Ixritec.ApplicationLayer.Tasks;

    /// <summary>
    /// Result of checking whether an activity can be finished. Besides the findings, it carries
    /// collections of the mandatory items that are still unfilled and the high-priority items that
    /// are still incomplete. Unlike the base, Result treats warnings as passable and fails only
    /// when some finding is not a Warning. It is disposable because it holds editable monitoring
    /// answers. Dispose disposes each of those answers but none of the other collections.
    /// </summary>
    public class FinishActivityValidation : ActivityActionValidation<FinishActivityValidationResult>
        , System.IDisposable
    {
        internal FinishActivityValidation(
            IEnumerable<FinishActivityValidationResult> finishActivityValidations
            , CollectionPresenter<FormDefinition> notFilledMandatoryForms
            , CollectionPresenter<MonitoringDefinition> notFilledMandatoryMonitorings
            , CollectionPresenter<ExecutionTask> notFilledMandatoryTasks
            , CollectionPresenter<EditableMonitoringAnswer> notSubmittedDirMonitorings
            , CollectionPresenter<ExecutionTask> notCompletedHighPriorityTasks
            , CollectionPresenter<MonitoringDefinition> notCompletedHighPriorityMonitorings
            , CollectionPresenter<FormDefinition> notCompletedHighPriorityForms
            , CollectionPresenter<BookingSheetDefinition> notCompletedHighPriorityBookingSheets
            , CollectionPresenter<ActivityStepRelatedToRecommendation> notCompletedHighPriorityRecommendationActivityStepActivitySteps)
            : base(finishActivityValidations)
        {
            this.NotFilledMandatoryForms = notFilledMandatoryForms;
            this.NotFilledMandatoryMonitorings = notFilledMandatoryMonitorings;
            this.NotFilledMandatoryTasks = notFilledMandatoryTasks;
            // The constructor's notSubmittedDirMonitorings argument is exposed as
            // NotSubmittedDirMonitoringAnswers, which Dispose later walks.
            this.NotSubmittedDirMonitoringAnswers = notSubmittedDirMonitorings;
            this.NotCompletedHighPriorityTasks = notCompletedHighPriorityTasks;
            this.NotCompletedHighPriorityForms = notCompletedHighPriorityForms;
            this.NotCompletedHighPriorityMonitorings = notCompletedHighPriorityMonitorings;
            this.NotCompletedHighPriorityBookingSheets = notCompletedHighPriorityBookingSheets;
            this.NotCompletedHighPriorityRecommendationActivitySteps = notCompletedHighPriorityRecommendationActivityStepActivitySteps;
        }

        public override bool Result
        {
            get
            {
                // All over an empty list is true, so no findings passes; for example, one Warning
                // plus one Error gives false.
                return this.FailedValidations.All(x => x.Type == ValidationResultType.Warning);
            }
        }

        public CollectionPresenter<FormDefinition> NotFilledMandatoryForms { get; }

        public CollectionPresenter<MonitoringDefinition> NotFilledMandatoryMonitorings { get; }

        public CollectionPresenter<ExecutionTask> NotFilledMandatoryTasks { get; }

        public CollectionPresenter<EditableMonitoringAnswer> NotSubmittedDirMonitoringAnswers { get; }

        public CollectionPresenter<ExecutionTask> NotCompletedHighPriorityTasks { get; }

        public CollectionPresenter<MonitoringDefinition> NotCompletedHighPriorityMonitorings { get; }

        public CollectionPresenter<FormDefinition> NotCompletedHighPriorityForms { get; }

        public CollectionPresenter<BookingSheetDefinition> NotCompletedHighPriorityBookingSheets { get; }

        public CollectionPresenter<ActivityStepRelatedToRecommendation> NotCompletedHighPriorityRecommendationActivitySteps { get; }

        public void Dispose()
        {
            // The foreach needs NotSubmittedDirMonitoringAnswers to be non-null, or Dispose throws
            // NullReferenceException; each answer is disposed on every call.
            foreach (var monitoringAnswer in this.NotSubmittedDirMonitoringAnswers)
            {
                monitoringAnswer.Dispose();
            }
        }
    }
}

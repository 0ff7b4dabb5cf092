/*
 * Wraps a business-layer planogram for the application layer. Plain properties read straight
 * through to the wrapped object, while each async method runs its work through
 * CustomTaskScheduler.Schedule and copies results out through captured locals. Marking compliant
 * updates the status and then raises StatusChanged. Marking non-compliant only builds a form
 * answer and raises FillFormNeeded with a save callback; the business object is marked
 * non-compliant, and StatusChanged raised, only when that callback runs. Related business objects
 * come back as fresh wrappers on each call, or null when absent.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.ApplicationLayer.Groups;
using Ixritec.ApplicationLayer.Planograms.Data;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Planograms;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Planograms
{
    public class Planogram
    {
        /// <summary>
        /// The single wrapped object; every property reads it live, so values follow its current
        /// state rather than a snapshot taken at construction.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Planograms.Planogram _planogram;

        /// <summary>
        /// Posted to the UI context after a status change, never invoked on the calling thread.
        /// </summary>
        public event EventHandler<PlanogramStatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Raised by MarkAsNonCompliantAsync so the UI can let the user fill the survey form before
        /// the status actually changes.
        /// </summary>
        public event EventHandler<FillFormNeededEventArgs> FillFormNeeded;

        /// <summary>
        /// Internal, so wrappers are created only inside this assembly, for example by
        /// PlanogramsListPresenter for each loaded planogram.
        /// </summary>
        internal Planogram(Ixritec.BusinessLayer.Planograms.Planogram planogram)
        {
            _planogram = planogram;
        }

        /// <summary>
        /// These attributes declare limits of 14 digits and 4 decimal places for this value;
        /// nothing in this class enforces them.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => _planogram.DecimalField;

        public string Id => _planogram.Id;

        public string Name => _planogram.Name;

        /// <summary>
        /// Casts the business-layer status by its underlying value, so both enums must keep
        /// matching numeric values.
        /// </summary>
        public PlanogramStatus Status => (PlanogramStatus)_planogram.Status;

        public byte[] Photo => _planogram.Photo;

        public byte[] PhotoThumbnail => _planogram.PhotoThumbnail;

        public DateTime? ValidFrom => _planogram.ValidFrom;

        public DateTime? ValidTill => _planogram.ValidTill;

        public string TextField => _planogram.TextField;

        public int? IntegerField => _planogram.IntegerField;

        public string Codelist1Label => _planogram.Codelist1Label;

        public string Codelist2Label => _planogram.Codelist2Label;

        public string Codelist3Label => _planogram.Codelist3Label;

        public string Codelist4Label => _planogram.Codelist4Label;

        public string Codelist5Label => _planogram.Codelist5Label;

        public string Codelist6Label => _planogram.Codelist6Label;

        public string TextFieldLabel => _planogram.TextFieldLabel;

        public string DecimalFieldLabel => _planogram.DecimalFieldLabel;

        public string IntegerFieldLabel => _planogram.IntegerFieldLabel;


        /// <summary>
        /// If MarkAsCompliant throws, the await rethrows it and no StatusChanged event is raised.
        /// </summary>
        public async Task MarkAsCompliantAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _planogram.MarkAsCompliant();
                
            }).ConfigureAwait(false);

            // Raised only after the scheduled work has finished, so handlers read the updated
            // Status.
            RaiseStatusChangedEvent();
        }

        public async Task MarkAsNonCompliantAsync()
        {
            // Assigned inside the scheduled lambda and read only after the await, once the
            // assignment has completed.
            EditableFormAnswer editableFormAnswer = null;
           

            await CustomTaskScheduler.Schedule(() =>
            {
                var blFormAnswer = _planogram.GetFormToFillForNonCompliantPlanogram();
                var blFormDefinition = blFormAnswer.FormDefinition;
                editableFormAnswer = new EditableFormAnswer(blFormAnswer, new FormDefinition(blFormDefinition));

            }).ConfigureAwait(false);


            // The status is not changed here; the event arguments carry a callback to
            // SaveFilledForm, which performs the actual marking.
            RaiseFillFormNeededEvent(editableFormAnswer);
        }

        /// <summary>
        /// Returns false if the scheduled check never assigns a result; otherwise returns the value
        /// of CheckIfIsMarkable.
        /// </summary>
        public async Task<Boolean> CanMarkAsync()
        {
            Boolean result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _planogram.CheckIfIsMarkable();
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Returns null when the planogram has no survey form; otherwise a read-only or an editable
        /// wrapper, chosen by the business answer's IsReadOnly flag.
        /// </summary>
        public async Task<FormAnswer> GetNonCompliantSurveyFormAsync()
        {
            FormAnswer result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_planogram.NonCompliantSurveyForm != null)
                {
                    var blFormAnswer = _planogram.NonCompliantSurveyForm;

                    var blFormDefinition = blFormAnswer.FormDefinition;

                    if (blFormAnswer.IsReadOnly)
                    {
                        result = new ReadOnlyFormAnswer(blFormAnswer, new FormDefinition(blFormDefinition));
                    }
                    else
                    {
                        result = new EditableFormAnswer(blFormAnswer, new FormDefinition(blFormDefinition));
                    }

                }
            }).ConfigureAwait(false);


            return result;
        }

        /// <summary>
        /// The same pattern repeats for codelists 1 to 6: null when the business value is null,
        /// otherwise a new CodelistItem wrapper on each call.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_planogram.Codelist1Value != null)
                {
                    result = new CodelistItem(_planogram.Codelist1Value);
                }
            }).ConfigureAwait(false);


            return result;
        }
        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_planogram.Codelist2Value != null)
                {
                    result = new CodelistItem(_planogram.Codelist2Value);
                }
            }).ConfigureAwait(false);


            return result;
        }
        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_planogram.Codelist3Value != null)
                {
                    result = new CodelistItem(_planogram.Codelist3Value);
                }
            }).ConfigureAwait(false);


            return result;
        }
        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_planogram.Codelist4Value != null)
                {
                    result = new CodelistItem(_planogram.Codelist4Value);
                }
            }).ConfigureAwait(false);


            return result;
        }
        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_planogram.Codelist5Value != null)
                {
                    result = new CodelistItem(_planogram.Codelist5Value);
                }
            }).ConfigureAwait(false);


            return result;
        }
        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_planogram.Codelist6Value != null)
                {
                    result = new CodelistItem(_planogram.Codelist6Value);
                }
            }).ConfigureAwait(false);


            return result;
        }

        /// <summary>
        /// Like the codelist getters, this builds a new wrapper on each call, so callers should not
        /// rely on reference equality between calls.
        /// </summary>
        public async Task<CustomerGroup> GetCustomerGroupAsync()
        {
            CustomerGroup result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_planogram.CustomerGroup != null)
                {
                    result = new CustomerGroup(_planogram.CustomerGroup);
                }
            }).ConfigureAwait(false);


            return result;
        }

        public async Task<SalesTeam> GetSalesTeamAsync()
        {
            SalesTeam result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_planogram.SalesTeam != null)
                {
                    result = new SalesTeam(_planogram.SalesTeam);
                }
            }).ConfigureAwait(false);


            return result;
        }

        private void RaiseStatusChangedEvent()
        {
            // Copying the delegate to a local means a handler unsubscribing between the null check
            // and the call cannot leave a null delegate to invoke.
            var handler = StatusChanged;
            if (handler != null)
            {
                // Status is read when the posted delegate runs on the UI context, not at posting
                // time, so it reflects any change made in between.
                ApplicationSessionContext.Instance.PostInUiContext(() 
                    => handler(this, new PlanogramStatusChangedEventArgs(this.Status)));
            }
        }

        private void RaiseFillFormNeededEvent(EditableFormAnswer editableFormAnswer)
        {
            var handler = FillFormNeeded;
            if (handler != null)
            {
                // The save callback closes over the same editableFormAnswer instance given to the
                // handlers, so whatever the user fills into it is what SaveFilledForm submits.
                ApplicationSessionContext.Instance.PostInUiContext(()
                    => handler(this, new FillFormNeededEventArgs(editableFormAnswer, () => this.SaveFilledForm(editableFormAnswer))));
            }
        }

        /// <summary>
        /// Submits the filled answer's business object to MarkAsNonCompliant, then raises
        /// StatusChanged; if the marking throws, no event is raised.
        /// </summary>
        private async Task SaveFilledForm(EditableFormAnswer editableFormAnswer)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _planogram.MarkAsNonCompliant(editableFormAnswer.BlFormAnswer);

            }).ConfigureAwait(false);

            RaiseStatusChangedEvent();
        }
    }
}

/*
 * Wraps a business-layer form definition, optionally bound to a customer activity, and exposes its
 * settings as pass-through properties. Async methods run inside CustomTaskScheduler.Schedule to
 * load answers, static labels, codelist values, the sales team and the attachment flag, each
 * returning its result through a captured local. Answer queries build a filter, load the
 * definition's Answers collection with it, and wrap each loaded item as an editable or read-only
 * answer bound back to this definition. When an activity is set, it narrows those queries to
 * answers filled on that activity. Internal callers report changes to editable answers through
 * RaiseEditableFormAnswerCollectionChangedEvent, which posts the public event to the UI context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.ApplicationLayer.Forms
{
    public class FormDefinition
    {
        private readonly BusinessLayer.Forms.FormDefinition _formDefinition;
        /// <summary>
        /// Null when the single-argument constructor is used; when set, both answer-collection
        /// queries are limited to answers filled on this activity.
        /// </summary>
        private readonly CustomerActivity _activity;

        /// <summary>
        /// Raised only from RaiseEditableFormAnswerCollectionChangedEvent, and always on the UI
        /// context rather than on the caller's thread.
        /// </summary>
        public event EventHandler<EditableFormAnswerCollectionChangedEventArgs> EditableFormAnswerCollectionChanged;

        internal FormDefinition(BusinessLayer.Forms.FormDefinition formDefinition)
        {
            _formDefinition = formDefinition;
        }

        internal FormDefinition(BusinessLayer.Forms.FormDefinition formDefinition, CustomerActivity activity)
            : this(formDefinition)
        {
            _activity = activity;
        }

        public bool AllowUseHistoricalAnswer
        {
            get { return _formDefinition.AllowUseHistoricalAnswer; }
        }

        public bool AllowCopyHistoricalAnswer
        {
            get { return _formDefinition.AllowCopyHistoricalAnswer; }
        }

        /// <summary>
        /// Only the presence of a deployment id is exposed here, not the id itself.
        /// </summary>
        public bool IsActiveDeployment
        {
            get { return _formDefinition.ActiveDeploymentInternalId != null; }
        }

        public string Name
        {
            get { return _formDefinition.Name; }
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        public string Id
        {
            get { return _formDefinition.Id; }
        }

        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        public DateTime? ValidFrom
        {
            get { return _formDefinition.ValidFrom; }
        }

        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        public DateTime? ValidTill
        {
            get { return _formDefinition.ValidTill; }
        }

        public DateTime Created
        {
            get { return _formDefinition.Created; }
        }

        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        public bool SignatureIsMandatory
        {
            get { return _formDefinition.SignatureIsMandatory; }
        }

        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        public bool MandatoryForActivity
        {
            get { return _formDefinition.MandatoryForActivity; }
        }

        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        public bool MandatoryForDay
        {
            get { return _formDefinition.MandatoryForDay; }
        }

        public int? IntegerField
        {
            get { return _formDefinition.IntegerField; }
        }

        public decimal? DecimalField
        {
            get { return _formDefinition.DecimalField; }
        }

        public string TextField
        {
            get { return _formDefinition.TextField; }
        }

        public string Note
        {
            get { return _formDefinition.Note; }
        }

        public bool Enabled
        {
            get { return _formDefinition.Enabled; }
        }

        public string DisabledMessage
        {
            get { return _formDefinition.DisabledMessage; }
        }

        public bool PreviewMode
        {
            get { return _formDefinition.PreviewMode; }
        }

        internal BusinessLayer.Forms.FormDefinition FormDefinitionBl
        {
            get { return _formDefinition; }
        }

        /// <summary>
        /// Throws InvalidOperationException when the definition is disabled. Otherwise it asks the
        /// business definition to Fill a new answer and wraps it as editable, bound to this
        /// definition and therefore to its activity.
        /// </summary>
        public EditableFormAnswer CreateAnswerForFill()
        {
            if (!Enabled)
            {
                throw new InvalidOperationException("Form is disabled");
            }
            return new EditableFormAnswer(_formDefinition.Fill(), this);
        }

        /// <summary>
        /// Filters to editable answers, optionally narrows them to those filled by the current
        /// session user, and narrows them further to the bound activity when there is one. Both
        /// narrowings apply together, so with onlyMyAnswers and an activity set, only the current
        /// user's answers on that activity come back.
        /// </summary>
        public async Task<CollectionPresenter<EditableFormAnswer>> GetEditableFormAnswerCollectionAsync(bool onlyMyAnswers = false)
        {
            CollectionPresenter<EditableFormAnswer> returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var filter = new FormAnswerCollectionFilterBuilder();
                filter.FilterEditableAnswers();
                if (onlyMyAnswers)
                {
                    filter.FilterFormAnswersFilledBy(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                }

                if (_activity != null)
                {
                    filter.FilterFormAnswersFilledOnActivity(_activity.CustomerActivityBl);
                }
                // LoadItems fills the definition's Answers collection with the filtered result,
                // which is then read straight back on the next line.
                _formDefinition.Answers.LoadItems(filter);

                // Every loaded answer is wrapped as editable; the filter above decides which
                // answers appear. ToList builds a separate list, so a later reload of Answers by
                // another call does not change the items already handed out.
                List<EditableFormAnswer> formAnswers = _formDefinition.Answers.Select(x=> new EditableFormAnswer(x, this)).ToList();
                returnedValue = new CollectionPresenter<EditableFormAnswer>(formAnswers);
            });

            return returnedValue;

        }

        /// <summary>
        /// Mirror of the editable query using FilterReadOnlyAnswers and ReadOnlyFormAnswer
        /// wrappers, with the same onlyMyAnswers and activity narrowing.
        /// </summary>
        public async Task<CollectionPresenter<ReadOnlyFormAnswer>> GetReadOnlyFormAnswerCollectionAsync(bool onlyMyAnswers = false)
        {
            CollectionPresenter<ReadOnlyFormAnswer> returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var filter = new FormAnswerCollectionFilterBuilder();
                filter.FilterReadOnlyAnswers();
                if (onlyMyAnswers)
                {
                    filter.FilterFormAnswersFilledBy(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                }

                if (_activity != null)
                {
                    filter.FilterFormAnswersFilledOnActivity(_activity.CustomerActivityBl);
                }

                _formDefinition.Answers.LoadItems(filter);
                List<ReadOnlyFormAnswer> formAnswers = _formDefinition.Answers.Select(x => new ReadOnlyFormAnswer(x, this)).ToList();
                returnedValue = new CollectionPresenter<ReadOnlyFormAnswer>(formAnswers);
            });

            return returnedValue;

        }

        /// <summary>
        /// Reads the label from a static member of the business FormDefinition, so it is the same
        /// for every definition instance; the other label getters below follow the same pattern.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = BusinessLayer.Forms.FormDefinition.Codelist1Label;
            });

            return returnedValue;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = BusinessLayer.Forms.FormDefinition.Codelist2Label;
            });

            return returnedValue;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = BusinessLayer.Forms.FormDefinition.Codelist3Label;
            });

            return returnedValue;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = BusinessLayer.Forms.FormDefinition.Codelist4Label;
            });

            return returnedValue;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = BusinessLayer.Forms.FormDefinition.Codelist5Label;
            });

            return returnedValue;
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = BusinessLayer.Forms.FormDefinition.Codelist6Label;
            });

            return returnedValue;
        }

        /// <summary>
        /// Same static-label pattern as the codelist labels.
        /// </summary>
        public async Task<string> GetTextFieldLabelAsync()
        {
            string returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = BusinessLayer.Forms.FormDefinition.TextFieldLabel;
            });

            return returnedValue;
        }

        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = BusinessLayer.Forms.FormDefinition.IntegerFieldLabel;
            });

            return returnedValue;
        }

        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = BusinessLayer.Forms.FormDefinition.DecimalFieldLabel;
            });

            return returnedValue;
        }

        /// <summary>
        /// Uses the session's current customer activity, not the activity this definition may be
        /// bound to, and returns null when there is none. The filter is built before scheduling,
        /// and the answer at index 0 of the loaded collection is taken. It is wrapped as read-only
        /// or editable according to its own IsReadOnly flag, because no editable or read-only
        /// filter is applied here.
        /// </summary>
        public async Task<FormAnswer> GetNewestAnswerFilledOnCurrentActivity()
        {
            FormAnswer returnedValue = null;
            CustomerActivity currentActivity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

            if (currentActivity != null)
            {
                var filter = new FormAnswerCollectionFilterBuilder();
                filter.FilterFormAnswersFilledOnActivity(currentActivity.CustomerActivityBl);

                await CustomTaskScheduler.Schedule(() =>
                {
                    FormAnswerCollection answers = _formDefinition.Answers;
                    answers.LoadItems(filter);
                    if (answers.Count > 0)
                    {
                        BusinessLayer.Forms.FormAnswer formAnswer = answers.GetFormAnswerAtIndex(0);
                        if (formAnswer.IsReadOnly)
                        {
                            returnedValue = new ReadOnlyFormAnswer(formAnswer, this);
                        }
                        else
                        {
                            returnedValue = new EditableFormAnswer(formAnswer, this);
                        }
                    }
                });
            }
            return returnedValue;
        }

        /// <summary>
        /// Returns null when the codelist value is unset; otherwise a new CodelistItem wrapper is
        /// made on each call. The other five codelist getters work the same way.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formDefinition.Codelist1Value != null)
                {
                    returnedValue = new CodelistItem(_formDefinition.Codelist1Value);
                }
            });
            return returnedValue;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formDefinition.Codelist2Value != null)
                {
                    returnedValue = new CodelistItem(_formDefinition.Codelist2Value);
                }
            });
            return returnedValue;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formDefinition.Codelist3Value != null)
                {
                    returnedValue = new CodelistItem(_formDefinition.Codelist3Value);
                }
            });
            return returnedValue;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formDefinition.Codelist4Value != null)
                {
                    returnedValue = new CodelistItem(_formDefinition.Codelist4Value);
                }
            });
            return returnedValue;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formDefinition.Codelist5Value != null)
                {
                    returnedValue = new CodelistItem(_formDefinition.Codelist5Value);
                }
            });
            return returnedValue;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formDefinition.Codelist6Value != null)
                {
                    returnedValue = new CodelistItem(_formDefinition.Codelist6Value);
                }
            });
            return returnedValue;
        }

        /// <summary>
        /// A new SalesTeam wrapper per call, or null when the definition has no sales team.
        /// </summary>
        public async Task<SalesTeam> GetSalesTeamAsync()
        {
            SalesTeam returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formDefinition.SalesTeam != null)
                {
                    returnedValue = new SalesTeam(_formDefinition.SalesTeam);
                }
            });
            return returnedValue;
        }

        /// <summary>
        /// Stays false unless the scheduled lambda sets it from HasAttachments.
        /// </summary>
        public async Task<bool> GetHasAttachmentsAsync()
        {
            bool returnedValue = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                returnedValue = _formDefinition.HasAttachments();
            });
            return returnedValue;
        }

        /// <summary>
        /// Null or non-FormDefinition arguments give false. Whenever both business definitions are
        /// present, equality is decided by FormDefinitionInternalId alone. The bound activity is
        /// not compared, so the same definition wrapped for two different activities counts as
        /// equal.
        /// </summary>
        [SuppressMessage("ReSharper", "BaseObjectEqualsIsObjectEquals")]
        public override bool Equals(object obj)
        {
            var result = false;
            var definition = obj as FormDefinition;
            if (definition != null)
            {
                result = base.Equals(obj);
                if (FormDefinitionBl != null && definition.FormDefinitionBl != null)
                {
                    result = FormDefinitionBl.FormDefinitionInternalId ==
                             definition.FormDefinitionBl.FormDefinitionInternalId;
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the delegate into a local first, so a handler removed after the null check is
        /// still invoked and one added afterwards is not. Nothing is posted when there are no
        /// subscribers. The event args are built when the UI context runs the posted lambda, with
        /// this definition as the sender.
        /// </summary>
        internal void RaiseEditableFormAnswerCollectionChangedEvent(EditableFormAnswer formAnswer, EditableFormAnswerCollectionAction action)
        {
            var handler = EditableFormAnswerCollectionChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new EditableFormAnswerCollectionChangedEventArgs(formAnswer, action));
                });
            }
        }
    }
}

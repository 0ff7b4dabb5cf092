/*
 * Keeps a form answer whose stored text is a customer contact's integer id. When the question is
 * built, that text is turned into a CustomerContact object, and whenever the answer changes the
 * object is turned back into invariant-culture id text. The constructor resolves both the current
 * and the previous answer text, and leaves either one null when CheckIfExists reports no such
 * contact. The setter, the copy path and the removal path each change _answer and AnswerData
 * together and then call UpdateTemporaryAnswer, so the object and its text form stay in step.
 */
using System;
using System.Globalization;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Forms
{
    /// <summary>
    /// Represents the form question, which type is CustomerContact.
    /// </summary>
    public class CustomerContactFormQuestion : FormQuestion
    {
        /// <summary>
        /// Object form of AnswerData, filled by the constructor and changed only by SetAnswer and
        /// RemoveAnswer.
        /// </summary>
        private CustomerContact _answer;

        internal CustomerContactFormQuestion(int formQuestionInternalId, FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            if (AnswerData != null)
            {
                // An id with no matching contact yields a null answer rather than an exception,
                // but non-numeric text makes int.Parse throw.
                _answer = CustomerContact.CheckIfExists(int.Parse(AnswerData))
                    ? new CustomerContact(int.Parse(AnswerData, CultureInfo.InvariantCulture))
                    : null;
            }

            if (LastAnswerData != null)
            {
                LastAnswer = CustomerContact.CheckIfExists(int.Parse(LastAnswerData))
                    ? new CustomerContact(int.Parse(LastAnswerData, CultureInfo.InvariantCulture))
                    : null;
            }
        }

        /// <summary>
        /// Gets or sets the answer of this form question.
        /// </summary>
        public CustomerContact Answer
        {
            get
            {
                return _answer;
            }

            set
            {
                // A read-only question rejects every assignment, including null.
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                SetAnswer(value);

                // The steps run in this order: store the answer, refresh the children if there are
                // any, recalculate dependent questions with events allowed, then update the
                // temporary answer.
                if (HasChildren)
                {
                    FormQuestionRepository.RefreshChildrens(this);
                }

                RecalculateDependentQuestions(true);
                UpdateTemporaryAnswer();
            }
        }

        private void SetAnswer(CustomerContact value)
        {
            _answer = value;
            // A contact whose id is null is stored as "0", because GetValueOrDefault returns 0,
            // and a null contact clears AnswerData.
            AnswerData = _answer != null ? _answer.ContactInternalId.GetValueOrDefault().ToString(CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        public CustomerContact LastAnswer { get; internal set; }

        public override FormQuestionType Type
        {
            get { return FormQuestionType.CustomerContact; }
        }

        /// <summary>
        /// Copies the last answer.
        /// </summary>
        public void CopyLastAnswer()
        {
            CopyAnswerFromLastAnswer();
        }

        internal override void CopyAnswerFromLastAnswer()
        {
            if (!IsReadOnly)
            {
                if (LastAnswer != null)
                {
                    // Nothing is copied, and no change is raised, when the answer already equals
                    // the last answer or the question is hidden, but the base copy still runs
                    // afterwards in every case.
                    if (!LastAnswer.Equals(_answer) && Visible)
                    {
                        SetAnswer(LastAnswer);
                        UpdateTemporaryAnswer();
                        OnPropertyChanged(nameof(CopyAnswerFromLastAnswer));
                    }
                }
            }

            base.CopyAnswerFromLastAnswer();
        }

        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            _answer = null;
            AnswerData = null;
            // Unlike the setter, removal refreshes no children and lets the caller decide whether
            // events are allowed.
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }
    }
}

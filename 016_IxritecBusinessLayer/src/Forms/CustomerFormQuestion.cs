/*
 * Binds a form question's stored text to a Customer, where the text holds the customer's integer
 * id. The constructor looks up both the current and the previous answer ids and keeps a Customer
 * only when CheckIfExists confirms it, otherwise null. Assigning Answer, copying the last answer
 * and removing the answer each update the object field and AnswerData together, then recalculate
 * dependents or notify, and finally refresh the temporary answer.
 */
using System;
using System.Globalization;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Forms
{
    /// <summary>
    /// Represents the form question, which type is CustomerRef.
    /// </summary>
    public class CustomerFormQuestion : FormQuestion
    {
        /// <summary>
        /// Mirrors AnswerData as an object and is kept in step with it by SetAnswer and
        /// RemoveAnswer.
        /// </summary>
        private Customer _answer;

        internal CustomerFormQuestion(int formQuestionInternalId, FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            if (AnswerData != null)
            {
                // An unknown id leaves the answer null, while text that is not an integer makes
                // int.Parse throw.
                _answer = Customer.CheckIfExists(int.Parse(AnswerData))
                    ? new Customer(int.Parse(AnswerData, CultureInfo.InvariantCulture))
                    : null;
            }

            if (LastAnswerData != null)
            {
                LastAnswer = Customer.CheckIfExists(int.Parse(LastAnswerData))
                    ? new Customer(int.Parse(LastAnswerData, CultureInfo.InvariantCulture))
                    : null;
            }
        }

        /// <summary>
        /// Gets or sets the answer of this form question.
        /// </summary>
        public Customer Answer
        {
            get
            {
                return _answer;
            }

            set
            {
                // Read-only questions throw here before anything is stored.
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                SetAnswer(value);

                // Children are refreshed after the new value is stored and before dependent
                // questions are recalculated with events allowed.
                if (HasChildren)
                {
                    FormQuestionRepository.RefreshChildrens(this);
                }

                RecalculateDependentQuestions(true);
                UpdateTemporaryAnswer();
            }
        }

        private void SetAnswer(Customer value)
        {
            _answer = value;
            // CustomerInternalId is written with the invariant culture, so the constructor can
            // parse the same text back.
            AnswerData = _answer != null ? _answer.CustomerInternalId.ToString(CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        public Customer LastAnswer { get; internal set; }

        public override FormQuestionType Type
        {
            get { return FormQuestionType.Customer; }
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
                    // The copy happens only for a visible question whose answer differs from the
                    // last one; the base copy runs either way.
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
            // The caller's flag decides whether the recalculation may change allowed events, and
            // no children are refreshed here.
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }
    }
}

/*
 * Holds a wholesaler, a Customer, as the answer, stored in AnswerData as the customer's internal
 * id in invariant format. An id whose customer no longer exists loads as null. An init function
 * can propose a wholesaler as text. The proposal is accepted only while _allowedInit is true, and
 * only when the text parses as an integer that names an existing wholesaler. User assignment,
 * copying the last answer and RemoveAnswer follow the same refresh, recalculation and
 * temporary-save sequence as the other question types.
 */
namespace Ixritec.BusinessLayer.Forms
{
    using System;
    using System.Globalization;
    using Ixritec.BusinessLayer.Customers;

    public class WholesalerFormQuestion : FormQuestion
    {
        private Customer _answer;
        private bool _allowedInit = true;

        internal WholesalerFormQuestion(int formQuestionInternalId, Forms.FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            if (AnswerData != null)
            {
                // The existence check runs first, so a stale id leaves the answer null.
                _answer = Customer.CheckIfExists(int.Parse(AnswerData)) ? new Customer(int.Parse(AnswerData, CultureInfo.InvariantCulture)) : null;
            }
            if (LastAnswerData != null)
            {
                LastAnswer = Customer.CheckIfExists(int.Parse(LastAnswerData)) ? new Customer(int.Parse(LastAnswerData, CultureInfo.InvariantCulture)) : null;
            }
            // Init is allowed only when no existing customer was loaded, which includes a stored
            // id whose customer is gone.
            _allowedInit = _answer == null;
        }

        public Customer Answer
        {
            get
            {
                return _answer;
            }
            set
            {
                _allowedInit = false;
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                SetAnswer(value);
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
            // Customer id 37 is stored as "37"; null clears AnswerData.
            AnswerData = _answer == null  ? null : _answer.CustomerInternalId.ToString(CultureInfo.InvariantCulture);
        }

        public Customer LastAnswer { get; internal set; }
        
        public override FormQuestionType Type
        {
            get { return FormQuestionType.Wholesaler; }
        }

        public void CopyLastAnswer()
        {
            CopyAnswerFromLastAnswer();
        }

        internal override void CopyAnswerFromLastAnswer()
        {
            // Copies only when the question is editable, a previous wholesaler exists and differs
            // from the current one, and the question is visible. The base step runs either way.
            if (!IsReadOnly && LastAnswer != null && !LastAnswer.Equals(_answer) && Visible)
            {
                SetAnswer(LastAnswer);
                UpdateTemporaryAnswer();
                OnPropertyChanged("CopyAnswerFromLastAnswer");
            }
            base.CopyAnswerFromLastAnswer();
        }

        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            _answer = null;
            AnswerData = null;
            // Re-enabled so the next recalculation may propose a wholesaler again.
            _allowedInit = true;
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }

        internal void DisableInit()
        {
            _allowedInit = false;
        }

        internal override void RecalculateAnswer(bool allowedEventsChanged)
        {
            RecalculateCurrentAnswer(allowedEventsChanged);
            base.RecalculateAnswer(allowedEventsChanged);
        }

        private void RecalculateCurrentAnswer(bool allowedEventsChanged)
        {
            // Runs only for an editable question that has an init function and whose answer has
            // not been set by the user.
            if (!IsReadOnly && InitFunction != null && _allowedInit)
            {
                var answer = FormQuestionRepository.InitFunctionRepository.EvaluateText(InitFunction, SeqNo);
                int answerAsInt;
                // NumberStyles.Number accepts surrounding spaces, a leading sign and group
                // separators, so " 1,234 " parses as 1234. Text that fails to parse, or names no
                // existing wholesaler, leaves the current answer unchanged.
                if (!string.IsNullOrEmpty(answer) && 
                    int.TryParse(answer, NumberStyles.Number, CultureInfo.InvariantCulture, out answerAsInt) &&
                    Customer.CheckWholesalerIfExists(answerAsInt))
                {
                    var wholesaler = new Customer(answerAsInt);
                    // Unlike the public setter, this path does not refresh children, recalculate
                    // dependents or save the temporary answer.
                    SetAnswer(wholesaler);
                    if (allowedEventsChanged)
                    {
                        OnPropertyChanged("RecalculateCurrentAnswer");
                    }
                }
            }
        }
    }
}

/*
 * Holds a free-text answer, stored unchanged in AnswerData. The answer can come from the user,
 * from the previous answer or from an init function. _allowedInit decides whether the init
 * function may still fill the answer; it is true only until an answer has been loaded or set.
 * Setting the answer refreshes child questions, recalculates dependent questions and saves the
 * temporary answer, in that order.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Forms
{
    public class TextFormQuestion : FormQuestion
    {
        private string _answer;
        private bool _allowedInit = true;

        internal TextFormQuestion(int formQuestionInternalId, Forms.FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            _answer = AnswerData;
            // A loaded answer, even an empty string, blocks the init function; only null leaves it
            // enabled.
            _allowedInit = _answer == null;
            LastAnswer = LastAnswerData;
        }

        public string Answer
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
                // The value is stored first, so the child refresh and dependent recalculation read
                // the new text.
                SetAnswer(value);
                if (HasChildren)
                {
                    FormQuestionRepository.RefreshChildrens(this);
                }
                RecalculateDependentQuestions(true);
                UpdateTemporaryAnswer();
            }
        }

        private void SetAnswer(string value)
        {
            _answer = value;
            AnswerData = _answer;
        }

        public string LastAnswer { get; internal set; }
        
        public override FormQuestionType Type
        {
            get { return FormQuestionType.Text; }
        }

        public void CopyLastAnswer()
        {
            CopyAnswerFromLastAnswer();
        }

        internal override void CopyAnswerFromLastAnswer()
        {
            if (!IsReadOnly)
            {
                // A null, empty or whitespace-only previous answer counts as missing, so the init
                // function is tried instead.
                if (!string.IsNullOrWhiteSpace(LastAnswer))
                {
                    if (!LastAnswer.Equals(_answer) && Visible)
                    {
                        SetAnswer(LastAnswer);
                        UpdateTemporaryAnswer();
                        OnPropertyChanged("CopyAnswerFromLastAnswer");
                    }
                }
                else
                {
                    RecalculateCurrentAnswer(true);
                }
            }
            base.CopyAnswerFromLastAnswer();
        }

        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            _answer = null;
            AnswerData = null;
            // Re-enabled so the next recalculation can fill the cleared answer from the init
            // function.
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
            // Applies only to an editable question with an init function that has not been
            // overridden. _allowedInit stays true, so each recalculation evaluates the function
            // again. Change events are raised only when the caller allows them.
            if (!IsReadOnly && InitFunction != null && _allowedInit)
            {
                _answer = FormQuestionRepository.InitFunctionRepository.EvaluateText(InitFunction, SeqNo);                 
                AnswerData = _answer;
                if (allowedEventsChanged)
                {
                    OnPropertyChanged("RecalculateCurrentAnswer");
                }
            }
        }
    }
}

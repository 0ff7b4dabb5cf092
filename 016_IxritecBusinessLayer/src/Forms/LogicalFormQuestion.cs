/*
 * Holds a yes/no answer, stored in AnswerData as "1", "0" or null, together with the previous
 * answer read from LastAnswerData. Setting Answer writes the string form, refreshes children,
 * recalculates dependent questions and updates the temporary answer. The _allowedInit flag decides
 * whether an init function may still compute the answer. It starts true and turns false once an
 * answer is loaded, set through Answer, or blocked by DisableInit. It turns true again when
 * RemoveAnswer clears the answer.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Forms
{
    public class LogicalFormQuestion : FormQuestion
    {
        internal LogicalFormQuestion(int formQuestionInternalId, FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            // Any stored value other than "1" reads as false. A loaded answer blocks later init
            // evaluation.
            if (AnswerData != null)
            {
                _answer = AnswerData.Equals("1");
                _allowedInit = false;
            }

            if (LastAnswerData != null)
            {
                LastAnswer = LastAnswerData.Equals("1");
            }
        }

        public bool? Answer
        {
            get => _answer;
            // _allowedInit is cleared before the read-only check. Even a rejected assignment
            // therefore stops the init function from later overwriting the answer.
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
                RecalculateDependentQuestions();
                UpdateTemporaryAnswer();
            }
        }

        private void SetAnswer(bool? value)
        {
            _answer = value;
            AnswerData = GetAnswerDataString(_answer);
        }

        public bool? LastAnswer { get; internal set; }

        public override FormQuestionType Type => FormQuestionType.Logical;

        public void CopyLastAnswer()
        {
            CopyAnswerFromLastAnswer();
        }

        /// <summary>
        /// A copy happens only when the question is editable, a last answer exists, it differs from
        /// the current one and the question is Visible. With no last answer, the init function may
        /// compute the answer instead, with change notification on. The base call runs in every
        /// case, read-only included.
        /// </summary>
        internal override void CopyAnswerFromLastAnswer()
        {
            if (!IsReadOnly)
            {
                if (LastAnswer.HasValue)
                {
                    if (!LastAnswer.Equals(_answer) && Visible)
                    {
                        SetAnswer(LastAnswer);
                        UpdateTemporaryAnswer();

                        OnPropertyChanged(nameof(CopyAnswerFromLastAnswer));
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
            _allowedInit = true;
            RecalculateDependentQuestions(allowedEventsChanged);

            UpdateTemporaryAnswer();
        }

        /// <summary>
        /// Applies this question's own init evaluation before the base recalculation runs.
        /// </summary>
        internal override void RecalculateAnswer(bool allowedEventsChanged)
        {
            RecalculateCurrentAnswer(allowedEventsChanged);

            base.RecalculateAnswer(allowedEventsChanged);
        }

        /// <summary>
        /// Evaluates only when the question is editable, an InitFunction exists and init is still
        /// allowed. The result is written to _answer, AnswerData and the temporary answer. A
        /// notification is raised only if allowedEventsChanged is true.
        /// </summary>
        private void RecalculateCurrentAnswer(bool allowedEventsChanged)
        {
            if (!IsReadOnly && InitFunction != null && _allowedInit)
            {
                _answer = FormQuestionRepository.InitFunctionRepository.EvaluateLogical(InitFunction, SeqNo);

                AnswerData = GetAnswerDataString(_answer);
                UpdateTemporaryAnswer();

                if (allowedEventsChanged)
                {
                    OnPropertyChanged(nameof(RecalculateCurrentAnswer));
                }
            }
        }

        internal void DisableInit()
        {
            _allowedInit = false;
        }

        /// <summary>
        /// Maps true to "1", false to "0" and null to null.
        /// </summary>
        private string GetAnswerDataString(bool? answer)
        {
            return answer == null ? null : (answer.Value ? "1" : "0");
        }

        private bool? _answer;
        private bool _allowedInit = true;
    }
}

/*
 * Holds a form question whose answer comes from evaluating its init function for its sequence
 * number. Assigning the answer also stores it in AnswerData, refreshes any children, recalculates
 * dependent questions and updates the temporary answer. Recalculating, or copying from the last
 * answer, first re-evaluates the init function and then runs the base behavior.
 */
namespace Ixritec.BusinessLayer.Forms
{
    public class CalculatedFormQuestion : FormQuestion
    {
        private string _answer;

        /// <summary>
        /// Rezultat obrauna ovog pitanja (kalkulacije init function-a).
        /// </summary>
        public string Answer
        {
            get => _answer;
            internal set
            {
                _answer = value;
                // Mirrors the value into AnswerData so the stored form data matches the property.
                AnswerData = _answer;
                if (HasChildren)
                    FormQuestionRepository.RefreshChildrens(this);
                // Always passes true, so dependents may raise change events here, unlike
                // RemoveAnswer, which forwards its caller's flag.
                RecalculateDependentQuestions(true);
                UpdateTemporaryAnswer();
            }
        }

        internal CalculatedFormQuestion(int formQuestionInternalId, FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            _answer = AnswerData;
            LastAnswer = LastAnswerData;
        }

        public string LastAnswer { get; internal set; }

        public override FormQuestionType Type => FormQuestionType.Calculated;

        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            _answer = null;
            AnswerData = null;
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }

        internal override void RecalculateAnswer(bool allowedEventsChanged)
        {
            RecalculateCurrentAnswer(allowedEventsChanged);
            base.RecalculateAnswer(allowedEventsChanged);
        }

        internal override void CopyAnswerFromLastAnswer()
        {
            RecalculateCurrentAnswer(true);
            base.CopyAnswerFromLastAnswer();
        }

        private void RecalculateCurrentAnswer(bool allowedEventsChanged)
        {
            // With no init function nothing is evaluated, and the earlier answer stays as it was.
            if (InitFunction != null)
            {
                _answer = FormQuestionRepository.InitFunctionRepository.EvaluateText(InitFunction, SeqNo);
                AnswerData = _answer;
                UpdateTemporaryAnswer();
                // Listeners get the name RecalculateCurrentAnswer, not Answer.
                if (allowedEventsChanged)
                    OnPropertyChanged(nameof(RecalculateCurrentAnswer));
            }
        }
    }
}

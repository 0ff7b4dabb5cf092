/*
 * Holds a decimal answer for a form question in two forms: the typed _answer, and its
 * invariant-culture string in AnswerData, which the constructor parses back on load. The value can
 * come from a user assignment, from copying the previous answer or from an init function. The
 * _allowedInit flag decides whether the init function may still overwrite the value. After a user
 * change the setter refreshes child questions, recalculates dependent questions and saves the
 * temporary answer, in that order. Digit, decimal-place and range rules come from an
 * AnswerFormatRepository that is built lazily.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;

namespace Ixritec.BusinessLayer.Forms
{
    using System;

    public class NumericFormQuestion : FormQuestion
    {
        private decimal? _answer;
        private readonly Lazy<Infrastructure.AnswerFormatRepository> _answerFormatRepository;
        /// <summary>
        /// True while the init function may fill the answer. A loaded answer, a user assignment or
        /// DisableInit turns it off, and RemoveAnswer turns it back on.
        /// </summary>
        private bool _allowedInit = true;

        internal NumericFormQuestion(int formQuestionInternalId, Forms.FormAnswer formAnswer) 
            : base(formQuestionInternalId, formAnswer)
        {
            // Built on first use, so the answer format is parsed only when a digit, range or
            // validation member is first read.
            _answerFormatRepository = new Lazy<Infrastructure.AnswerFormatRepository>(() => 
                new Infrastructure.AnswerFormatRepository(AnswerFormat, 1, 14, 4, 1024));
            if (AnswerData != null)
            {
                // Invariant culture matches the formatting in SetAnswer, so "12.5" reads back as
                // 12.5 whatever the device culture. A loaded answer also blocks the init function.
                _answer = decimal.Parse(AnswerData, CultureInfo.InvariantCulture);
                _allowedInit = false;
            }
            if (LastAnswerData != null)
            {
                LastAnswer = decimal.Parse(LastAnswerData, CultureInfo.InvariantCulture);
            }
        }

        public decimal? Answer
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
                // The new value is stored first, so the child refresh and the dependent
                // recalculation below both see it.
                SetAnswer(value);
                if (HasChildren)
                {
                    FormQuestionRepository.RefreshChildrens(this);
                }
                RecalculateDependentQuestions(true);
                UpdateTemporaryAnswer();
            }
        }

        private void SetAnswer(decimal? value)
        {
            _answer = value;
            // A null value clears AnswerData. Decimal formatting keeps the scale, so 12.50m is
            // stored as "12.50".
            AnswerData = !_answer.HasValue ? null : _answer.Value.ToString(CultureInfo.InvariantCulture);
        }

        public decimal? LastAnswer { get; internal set; }
        
        public override FormQuestionType Type
        {
            get { return FormQuestionType.Numeric; }
        }

        public int NumberOfDigits
        {
            get { return _answerFormatRepository.Value.NumberOfDigits; }
        }

        public int NumberOfDecimalPlaces
        {
            get { return _answerFormatRepository.Value.NumberOfDecimalPlaces; }
        }

        public IEnumerable<Range<decimal>> AllowedRanges
        {
            get { return _answerFormatRepository.Value.AllowedRanges; }
        }

        /// <summary>
        /// These checks pass the current Answer, which may be null, straight to the format
        /// repository.
        /// </summary>
        internal bool HasAnswerValidRange
        {
            get { return _answerFormatRepository.Value.HasAnswerValidRange(Answer); }
        }

        internal bool HasValidDecimalPlaces
        {
            get { return _answerFormatRepository.Value.HasValidDecimalPlaces(Answer); }
        }

        internal bool HasValidNumbeOfDigits
        {
            get { return _answerFormatRepository.Value.HasValidNumbeOfDigits(Answer); }
        }

        public void CopyLastAnswer()
        {
            CopyAnswerFromLastAnswer();
        }

        /// <summary>
        /// On an editable question, a stored LastAnswer is copied only if it differs from the
        /// current value and the question is visible. With no LastAnswer the init function is tried
        /// instead. The base step runs in every case, read-only included.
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

        /// <summary>
        /// Clears both forms of the answer and re-enables the init function, so the next
        /// recalculation can fill the value again. The flag only controls change events during the
        /// dependent recalculation.
        /// </summary>
        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            _answer = null;
            AnswerData = null;
            _allowedInit = true;
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }

        /// <summary>
        /// Stops the init function from replacing the value without having to assign one.
        /// </summary>
        internal void DisableInit()
        {
            _allowedInit = false;
        }

        /// <summary>
        /// The question's own value is recalculated before the base step runs.
        /// </summary>
        internal override void RecalculateAnswer(bool allowedEventsChanged)
        {
            RecalculateCurrentAnswer(allowedEventsChanged);
            base.RecalculateAnswer(allowedEventsChanged);
        }

        /// <summary>
        /// Runs only for an editable question that has an init function and whose value is not
        /// fixed. It writes the fields directly, so _allowedInit stays true and later
        /// recalculations keep refreshing the value. No child refresh or dependent recalculation
        /// happens here.
        /// </summary>
        private void RecalculateCurrentAnswer(bool allowedEventsChanged)
        {
            if (!IsReadOnly && InitFunction != null && _allowedInit)
            {
                _answer = FormQuestionRepository.InitFunctionRepository.EvaluateNumeric(InitFunction, SeqNo);                
                AnswerData = !_answer.HasValue ? null : _answer.Value.ToString(CultureInfo.InvariantCulture);
                UpdateTemporaryAnswer();
                if (allowedEventsChanged)
                {
                    OnPropertyChanged("RecalculateCurrentAnswer");
                }
            }
        }
    }
}

/*
 * Holds a single-choice answer picked from options parsed out of QuestionAnswer. The text after
 * the first colon is turned into FormQuestionOption objects. The stored answer is a string of '0'
 * and '1' characters with one position per option: GetAnswerDataString encodes it and GetAnswer
 * decodes it. Setting the answer refreshes child questions, recalculates dependent questions and
 * saves the temporary answer. CopyAnswerFromLastAnswer can instead restore the previous answer.
 */
namespace Ixritec.BusinessLayer.Forms
{
    using System.Linq;
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class OneFromManyFormQuestion : FormQuestion
    {
        private readonly Lazy<List<FormQuestionOption>> _answerOptions;
        private FormQuestionOption _answer;

        internal OneFromManyFormQuestion(int formQuestionInternalId, Forms.FormAnswer formAnswer) 
            : base(formQuestionInternalId, formAnswer)
        {
            {
                // QuestionAnswer must contain a colon. Without one the start index is Length + 1,
                // and Substring throws ArgumentOutOfRangeException.
                var firstColonIndexOccurence = GetFirstColonIndexOccurence(QuestionAnswer);
                var questionAnswer = QuestionAnswer.Substring(firstColonIndexOccurence,
                                                              QuestionAnswer.Length - firstColonIndexOccurence);
                // Declared lazy, but GetAnswer below reads AnswerOptions, so the list is built
                // during construction.
                _answerOptions = new Lazy<List<FormQuestionOption>>(() => new List<FormQuestionOption>(ParseAnswers(questionAnswer)
                                                                                                                   .Select(x => new FormQuestionOption(x))
                                                                                                                   .ToList()));
            }
            // Both values are decoded against the same option list, so LastAnswer is one of the
            // AnswerOptions instances and SetAnswer can encode it again.
            _answer = GetAnswer(AnswerData);
            LastAnswer = GetAnswer(LastAnswerData);
        }

        public FormQuestionOption Answer
        {
            get
            {
                return _answer;
            }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                // The value is stored before children and dependents are refreshed, so they read
                // the new choice.
                SetAnswer(value);
                if (HasChildren)
                {
                    FormQuestionRepository.RefreshChildrens(this);
                }
                RecalculateDependentQuestions(true);
                UpdateTemporaryAnswer();
            }
        }

        private void SetAnswer(FormQuestionOption value)
        {
            _answer = value;
            AnswerData = this.GetAnswerDataString(_answer);
        }

        public FormQuestionOption LastAnswer { get; private set; }
        
        public IEnumerable<FormQuestionOption> AnswerOptions
        {
            get { return _answerOptions.Value; }
        }

        public override FormQuestionType Type
        {
            get { return FormQuestionType.OneFromMany; }
        }

        public void CopyLastAnswer()
        {
            CopyAnswerFromLastAnswer();
        }

        internal override void CopyAnswerFromLastAnswer()
        {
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
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }

        private FormQuestionOption GetAnswer(string answerData)
        {
            return GetAnswer(answerData, AnswerOptions);
        }

        /// <summary>
        /// Returns null for null data or when the length differs from the option count. Otherwise
        /// the option at each '1' is picked, and if several positions hold '1' the last one wins.
        /// With options A, B, C: "010" gives B, "011" gives C, "01" gives null.
        /// </summary>
        internal static FormQuestionOption GetAnswer(string answerData, 
                                                     IEnumerable<FormQuestionOption> answerOptions)
        {
            FormQuestionOption result = null;
            var optionIndex = 0;
            if (answerData != null &&
                answerData
                      .Length == answerOptions.Count())
                foreach (var character in answerData)
                {
                    if (character.Equals('1'))
                    {
                        result = answerOptions.ToArray()[optionIndex];
                    }
                    optionIndex++;
                }
            return result;
        }

        internal static IEnumerable<string> ParseAnswers(string answers)
        {
            return ParseQuestionAnswerToOptions(answers);
        }

        /// <summary>
        /// Counts the characters before the first ':' and adds one, giving the index just past the
        /// colon. For "Q:xyz" one character precedes the colon, so the result is 2 and the options
        /// text is "xyz".
        /// </summary>
        private int GetFirstColonIndexOccurence(string questionAnswer)
        {
            return (1 + questionAnswer.Cast<char>()
                                          .TakeWhile(character => character != ':')
                                          .Count());
        }

        /// <summary>
        /// Options are compared by reference, so the answer must be an instance taken from
        /// AnswerOptions; an equal but separate object encodes as all zeros. With options A, B, C
        /// and answer B the result is "010". A null answer gives null.
        /// </summary>
        private string GetAnswerDataString(FormQuestionOption answer)
        {
            StringBuilder result = null;
            if (answer != null)
            {
                result = new StringBuilder();
                foreach (var value in AnswerOptions)
                {
                    result.Append(ReferenceEquals(value, answer) ? '1' : '0');
                }
            }
            return result == null ? null : result.ToString();
        }
    }
}

/*
 * Holds a multiple-choice answer as a list of options, stored in AnswerData as a string with one
 * '1' or '0' per option, in option order. The options are parsed lazily from the part of
 * QuestionAnswer after its first colon. The constructor decodes both the current and the last
 * answer against those options. Setting Answer re-encodes the string, refreshes children,
 * recalculates dependent questions and updates the temporary answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Forms
{
    public class ManyFromManyFormQuestion : FormQuestion
    {
        internal ManyFromManyFormQuestion(int formQuestionInternalId, FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            // The helper returns the index just past the first colon. For "AB:xyz" it counts 2
            // characters before the colon and returns 3, so questionAnswer becomes "xyz".
            var indexOfFirstColon = GetFirstColonIndexOccurence(QuestionAnswer);

            string questionAnswer = QuestionAnswer.Substring(indexOfFirstColon, QuestionAnswer.Length - indexOfFirstColon);

            _answerOptions = new Lazy<List<FormQuestionOption>>(() => new List<FormQuestionOption>(ParseAnswers(questionAnswer).Select(x => new FormQuestionOption(x)).ToList()));

            // This must run after _answerOptions is assigned, because GetAnswer reads
            // AnswerOptions and so forces the lazy parse.
            _answer = GetAnswer(AnswerData);
            LastAnswer = GetAnswer(LastAnswerData);
        }

        public List<FormQuestionOption> Answer
        {
            get => _answer;
            set
            {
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

        private void SetAnswer(List<FormQuestionOption> value)
        {
            _answer = value;
            AnswerData = GetAnswerDataString(_answer);
        }

        public IEnumerable<FormQuestionOption> LastAnswer { get; private set; }

        public IEnumerable<FormQuestionOption> AnswerOptions => _answerOptions.Value;

        public override FormQuestionType Type => FormQuestionType.ManyFromMany;

        public void CopyLastAnswer()
        {
            CopyAnswerFromLastAnswer();
        }

        /// <summary>
        /// Copies when the question is editable, a last answer exists, the two sets differ and the
        /// question is Visible. A new list built from LastAnswer is stored, so later edits to
        /// _answer leave LastAnswer unchanged.
        /// </summary>
        internal override void CopyAnswerFromLastAnswer()
        {
            if (!IsReadOnly && LastAnswer != null)
            {
                if (!ManyFromManyOptionsAreSame(_answer, LastAnswer) && Visible)
                {
                    SetAnswer(LastAnswer.ToList());
                    UpdateTemporaryAnswer();

                    OnPropertyChanged(nameof(CopyAnswerFromLastAnswer));
                }
            }

            base.CopyAnswerFromLastAnswer();
        }

        /// <summary>
        /// The list is emptied in place rather than replaced, so a caller holding the list from
        /// Answer sees it empty. An empty list encodes to a null AnswerData.
        /// </summary>
        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            _answer?.Clear();
            AnswerData = GetAnswerDataString(_answer);
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }

        private List<FormQuestionOption> GetAnswer(string answerData)
        {
            return GetAnswer(answerData, AnswerOptions);
        }

        /// <summary>
        /// Decodes by position: "101" against options A, B, C gives [A, C]. If the string is null
        /// or its length differs from the option count, the result is an empty list, never null.
        /// </summary>
        internal static List<FormQuestionOption> GetAnswer(string answerData, IEnumerable<FormQuestionOption> answerOptions)
        {
            int i = 0;
            var result = new List<FormQuestionOption>();
            if (answerData != null && answerData.Length == answerOptions.Count())
            {
                foreach (var c in answerData)
                {
                    if (c.Equals('1'))
                        result.Add(answerOptions.ToArray()[i]);
                    ++i;
                }
            }
            return result;
        }

        private static IEnumerable<string> ParseAnswers(string answers)
        {
            return ParseQuestionAnswerToOptions(answers);
        }

        private int GetFirstColonIndexOccurence(string questionAnswer)
        {
            return 1 + questionAnswer.Cast<char>().TakeWhile(character => character != ':').Count();
        }

        /// <summary>
        /// Walks AnswerOptions rather than the answer, so the string follows option order: [C, A]
        /// over A, B, C gives "101". A null or empty answer gives null, not a string of zeros.
        /// </summary>
        private string GetAnswerDataString(List<FormQuestionOption> answer)
        {
            StringBuilder result = null;
            if (answer != null && answer.Count > 0)
            {
                result = new StringBuilder();
                foreach (var a in AnswerOptions)
                {
                    result.Append(answer.Contains(a) ? '1' : '0');
                }
            }
            return result?.ToString();
        }

        /// <summary>
        /// Two answers count as the same when their counts match and no item of the last answer is
        /// missing from the current one. A null current answer is always treated as different.
        /// </summary>
        private bool ManyFromManyOptionsAreSame(IEnumerable<FormQuestionOption> currentAnswer, IEnumerable<FormQuestionOption> lastAnswer)
        {
            bool result = false;
            if (currentAnswer != null && lastAnswer.Count() == currentAnswer.Count())
            {
                result = !lastAnswer.Except(currentAnswer).Any();
            }

            return result;
        }

        private readonly Lazy<List<FormQuestionOption>> _answerOptions;
        private List<FormQuestionOption> _answer;
    }
}

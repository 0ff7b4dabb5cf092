/*
 * Holds a free-text answer whose maximum length comes from an AnswerFormatRepository built from
 * AnswerFormat on first use. The stored raw text becomes the answer unchanged. The setter turns
 * blank or whitespace-only input into null before storing and saving, and the save is an insert
 * when there was no previous answer.
 */
using Ixritec.BusinessLayer.Infrastructure;
using System;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public class GenInfoOfTypeText : GenInfo
    {
        private readonly Lazy<AnswerFormatRepository> _answerFormatRepository;

        private string _answer;

        internal GenInfoOfTypeText(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
            : base(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly)
        {
            _answerFormatRepository = new Lazy<AnswerFormatRepository>(() => new AnswerFormatRepository(
                AnswerFormat,
                2,
                14,
                4,
                1024));

            _answer = RawAnswer;
        }

        public string Answer
        {
            get => _answer;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                var saveAsInsert = _answer == null;

                _answer = !string.IsNullOrWhiteSpace(value) ? value : null;
                SetRawAnswer(!string.IsNullOrEmpty(_answer) ? _answer : null);

                Save(saveAsInsert);
            }
        }

        public int MaxLength => _answerFormatRepository.Value.MaxStringLength;

        public override GenInfoType Type => GenInfoType.Text;

        /// <summary>
        /// A raw answer of only whitespace is kept as the answer but still counts as unanswered.
        /// </summary>
        public override bool IsAnswered => !string.IsNullOrWhiteSpace(Answer);

        /// <summary>
        /// A null answer is valid. Otherwise, reading MaxLength builds the repository, and a text
        /// of exactly MaxLength characters still passes.
        /// </summary>
        internal override bool Validate() => _answer == null || _answer.Length <= MaxLength;
    }
}

/*
 * Holds a numeric answer whose raw text is read and written with the invariant culture, so '.' is
 * the decimal separator. Limits on digits, decimal places and allowed ranges come from an
 * AnswerFormatRepository built from AnswerFormat on first use. Validate applies those limits only
 * when a value is set. The setter saves the new value, as an insert when there was none before.
 */
using Ixritec.BusinessLayer.Infrastructure;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public class GenInfoOfTypeDecimal : GenInfo
    {
        private readonly Lazy<AnswerFormatRepository> _answerFormatRepository;
        private decimal? _answer;

        internal GenInfoOfTypeDecimal(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
            : base(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly)
        {
            // Lazy, so the answer format is parsed only when NumberOfDigits, NumberOfDecimalPlaces
            // or AllowedRanges is first read, or when Validate runs with a value set.
            _answerFormatRepository = new Lazy<AnswerFormatRepository>(() => new AnswerFormatRepository(
                AnswerFormat,
                2,
                14,
                4,
                1024));

            // A raw value that is not an invariant-culture number makes decimal.Parse throw, so
            // construction fails.
            _answer = string.IsNullOrWhiteSpace(RawAnswer) ? (decimal?)null : decimal.Parse(RawAnswer, CultureInfo.InvariantCulture);
        }

        public decimal? Answer
        {
            get => _answer;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                var saveAsInsert = !_answer.HasValue;
                _answer = value;
                SetRawAnswer(_answer.HasValue ? _answer.Value.ToString(CultureInfo.InvariantCulture) : null);
                Save(saveAsInsert);
            }
        }

        public int NumberOfDigits => _answerFormatRepository.Value.NumberOfDigits;

        public int NumberOfDecimalPlaces => _answerFormatRepository.Value.NumberOfDecimalPlaces;

        public IEnumerable<Range<decimal>> AllowedRanges => _answerFormatRepository.Value.AllowedRanges;

        public override GenInfoType Type => GenInfoType.Decimal;

        public override bool IsAnswered => Answer.HasValue;

        /// <summary>
        /// A null answer is valid. Otherwise range, decimal places and digit count must all pass,
        /// and all three checks run even when an earlier one fails.
        /// </summary>
        internal override bool Validate()
        {
            bool result = true;

            if (_answer.HasValue)
            {
                bool hasAnswerValidRange = _answerFormatRepository.Value.HasAnswerValidRange(_answer);
                bool hasValidDecimalPlaces = _answerFormatRepository.Value.HasValidDecimalPlaces(_answer);
                bool hasValidNumbeOfDigits = _answerFormatRepository.Value.HasValidNumbeOfDigits(_answer);

                result = hasAnswerValidRange && hasValidDecimalPlaces && hasValidNumbeOfDigits;

            }

            return result;
        }
    }
}

/*
 * Holds a single-choice answer stored in the same positional string used by multi-select items.
 * Decoding keeps only the first '1', so "011" over [A, B, C] reads as B. Encoding writes exactly
 * one '1', so choosing C gives "001". Setting null stores null, and the save is an insert when
 * there was no previous choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public class GenInfoOfTypeOneFromMany : GenInfo
    {
        private GenInfoAnswerOption _answer;

        internal GenInfoOfTypeOneFromMany(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
           : base(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly)
        {
            // The options must exist before decoding, because decoding picks them by position.
            PossibleAnswers = GenInfoFactory.GetPossibleAnswersFromString(AnswerFormat);
            _answer = GenInfoFactory.GetSetAnswersFromString(RawAnswer, PossibleAnswers).FirstOrDefault();
        }

        public GenInfoAnswerOption Answer
        {
            get => _answer;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                var saveAsInsert = _answer == null;

                _answer = value;
                SetRawAnswer(_answer == null ? null : GenInfoFactory.ConvertAnswersToRawAnswer(new[] { Answer }, PossibleAnswers));
                Save(saveAsInsert);
            }
        }

        public IEnumerable<GenInfoAnswerOption> PossibleAnswers { get; internal set; }

        public override GenInfoType Type => GenInfoType.OneFromMany;

        public override bool IsAnswered => Answer != null;
    }
}

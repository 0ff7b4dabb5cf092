/*
 * Holds a multi-select answer stored as one '1' or '0' per possible option. The constructor parses
 * the options from AnswerFormat before decoding RawAnswer, because decoding picks options by
 * position. An empty or null selection is stored as null, not as a string of zeros.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public class GenInfoOfTypeManyFromMany : GenInfo
    {
        private IEnumerable<GenInfoAnswerOption> _answer;

        internal GenInfoOfTypeManyFromMany(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
           : base(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly)
        {
            PossibleAnswers = GenInfoFactory.GetPossibleAnswersFromString(AnswerFormat);
            _answer = GenInfoFactory.GetSetAnswersFromString(RawAnswer, PossibleAnswers);
        }

        public IEnumerable<GenInfoAnswerOption> Answer
        {
            get => _answer;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                // Unlike the other types, whether the save is an insert depends on the stored raw
                // answer being null, not on the previous selection.
                var saveAsInsert = RawAnswer == null;

                _answer = value;
                SetRawAnswer((_answer != null && _answer.Any()) ? GenInfoFactory.ConvertAnswersToRawAnswer(Answer, PossibleAnswers) : null);
                Save(saveAsInsert);
            }
        }

        public IEnumerable<GenInfoAnswerOption> PossibleAnswers { get; internal set; }

        public override GenInfoType Type => GenInfoType.ManyFromMany;

        public override bool IsAnswered => Answer != null && Answer.Any();
    }
}

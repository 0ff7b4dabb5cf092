/*
 * Holds a yes/no answer stored as "1" or "0". A blank raw answer reads as null, "1" as true and
 * any other text as false. The setter writes "1", "0" or null and saves, as an insert when there
 * was no previous value.
 */
using System;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public class GenInfoOfTypeLogical : GenInfo
    {
        private bool? _answer;

        internal GenInfoOfTypeLogical(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
            : base(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly)
        {
            _answer = string.IsNullOrWhiteSpace(RawAnswer) ? (bool?)null : RawAnswer.Equals("1");
        }

        public bool? Answer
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
                SetRawAnswer(_answer.HasValue ? (_answer.Value ? "1" : "0") : null);
                Save(saveAsInsert);
            }
        }

        public override GenInfoType Type => GenInfoType.Logical;

        public override bool IsAnswered => Answer.HasValue;
    }
}

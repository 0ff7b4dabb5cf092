/*
 * Holds one selectable option of a one-from-many question: its key and its display text, both
 * fixed at construction and settable only inside the class.
 */
namespace Ixritec.BusinessLayer.Locations
{
    public class OneFromManyLocationQuestionAnswerOption
    {
        internal OneFromManyLocationQuestionAnswerOption(int oneFromManyLocationQuestionAnswerOptionInternalId, string value)
        {
            OneFromManyLocationQuestionAnswerOptionInternalId = oneFromManyLocationQuestionAnswerOptionInternalId;
            Value = value;
        }

        public string Value { get; private set; }

        public int OneFromManyLocationQuestionAnswerOptionInternalId { get; private set; }
    }
}

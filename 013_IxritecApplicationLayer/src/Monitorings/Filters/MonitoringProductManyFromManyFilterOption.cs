/*
 * Represents one selectable entry in a multi-select filter: either the Empty entry or a value
 * taken from a question option or a codelist item. The entry's display value and internal id are
 * copied at construction.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class MonitoringProductManyFromManyFilterOption
    {
        /// <summary>
        /// Used as the Empty entry's InternalId; entries that carry a value copy their id from the
        /// source instead.
        /// </summary>
        private const int EmptyInternalId = -1;


        internal MonitoringProductManyFromManyFilterOption()
        {
            Type = MonitoringProductManyFromManyFilterOptionType.Empty;
            InternalId = EmptyInternalId;
        }

        internal MonitoringProductManyFromManyFilterOption(OneFromManyMonitoringQuestionOption questionOption)
        {
            Type = MonitoringProductManyFromManyFilterOptionType.WithValue;
            QuestionOption = questionOption;
            InternalId = questionOption.InternalId;
            Value = questionOption.Value;
        }

        internal MonitoringProductManyFromManyFilterOption(CodelistItem codelistItem)
        {
            Type = MonitoringProductManyFromManyFilterOptionType.WithValue;
            CodelistItem = codelistItem;
            InternalId = codelistItem.CodelistItemInternalId;
            Value = codelistItem.Value;
        }


        /// <summary>
        /// Null for the Empty entry, which sets no value.
        /// </summary>
        public string Value { get; }
        public int InternalId { get; }
        public MonitoringProductManyFromManyFilterOptionType Type { get; }

        /// <summary>
        /// Set only by the question-option constructor; the codelist constructor sets CodelistItem
        /// instead, and the Empty entry sets neither.
        /// </summary>
        internal OneFromManyMonitoringQuestionOption QuestionOption { get; set; }
        internal CodelistItem CodelistItem { get; set; }
    }
}

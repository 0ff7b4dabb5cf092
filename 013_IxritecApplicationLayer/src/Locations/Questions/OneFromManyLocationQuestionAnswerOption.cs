/*
 * Wraps one business-layer answer option, exposing its value and comparing options by the
 * business-layer internal id.
 */
using BlOneFromManyLocationQuestionAnswerOption = Ixritec.BusinessLayer.Locations.OneFromManyLocationQuestionAnswerOption;

namespace Ixritec.ApplicationLayer.Locations.Questions
{
    public class OneFromManyLocationQuestionAnswerOption
    {
        private readonly BlOneFromManyLocationQuestionAnswerOption _oneFromManyLocationQuestionAnswerOption;

        internal OneFromManyLocationQuestionAnswerOption(BlOneFromManyLocationQuestionAnswerOption oneFromManyLocationQuestionAnswerOption)
        {
            _oneFromManyLocationQuestionAnswerOption = oneFromManyLocationQuestionAnswerOption;
        }

        public string Value => _oneFromManyLocationQuestionAnswerOption.Value;

        internal BlOneFromManyLocationQuestionAnswerOption BlIOneFromManyLocationQuestionAnswerOption => _oneFromManyLocationQuestionAnswerOption;

        /// <summary>
        /// Two wrappers are equal when their business-layer options have the same internal id, even
        /// if they were created separately; null or another type gives false. For example, two
        /// options wrapping id 5 compare equal, while ids 5 and 6 do not.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (!(obj is OneFromManyLocationQuestionAnswerOption right))
            {
                return false;
            }

            return _oneFromManyLocationQuestionAnswerOption.OneFromManyLocationQuestionAnswerOptionInternalId ==
                   right.BlIOneFromManyLocationQuestionAnswerOption.OneFromManyLocationQuestionAnswerOptionInternalId;
        }
    }
}

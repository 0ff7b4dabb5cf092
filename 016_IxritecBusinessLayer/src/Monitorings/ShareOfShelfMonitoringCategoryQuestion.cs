/*
 * Handles a share-of-shelf category question whose answer is a nullable decimal. StringToAnswer
 * reads invariant-culture text and returns null for blank input. AnswerToString writes the value
 * with exactly four decimals, so 12.5 becomes "12.5000", and gives null when there is no answer.
 */
using System.Globalization;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class ShareOfShelfMonitoringCategoryQuestion : MonitoringCategoryQuestion
    {
        internal ShareOfShelfMonitoringCategoryQuestion(
            MonitoringDefinition monitoringDefinition,
            int monitoringCategoryQuestionInternalId)
            : base(monitoringDefinition, monitoringCategoryQuestionInternalId)
        {
        }

        public override MonitoringCategoryQuestionDataType DataType
        {
            get { return MonitoringCategoryQuestionDataType.ShareOfShelf; }
        }

        public decimal? StringToAnswer(string rawString)
        {
            decimal? result = null;

            if (!string.IsNullOrWhiteSpace(rawString))
            {
                // Text that is not a number makes decimal.Parse throw instead of giving null.
                result = decimal.Parse(rawString, CultureInfo.InvariantCulture);
            }

            return result;
        }

        internal string AnswerToString(decimal? rawAnswer)
        {
            string result = null;
            if (rawAnswer != null)
            {
                result = rawAnswer.Value.ToString("0.0000", CultureInfo.InvariantCulture);
            }

            return result;
        }
    }
}

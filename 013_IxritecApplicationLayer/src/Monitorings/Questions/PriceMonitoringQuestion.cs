using System.Threading.Tasks;
using BlPriceMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.PriceMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    /// <summary>
    /// Represents presentation price monitoring question.
    /// </summary>
    public class PriceMonitoringQuestion : MonitoringQuestion
    {
        /// <summary>
        /// The same instance that the base class holds, kept with its specific type for the digit
        /// and read-only settings.
        /// </summary>
        readonly BlPriceMonitoringQuestion _priceMonitoringQuestion;

        /// <summary>
        /// Constructor for paring BL price monitoring question to AL price monitoring question
        /// </summary>
        /// <param name="priceMonitoringQuestion">BL price monitoring question</param>
        /// <param name="numberOfDecimalPlaces">Number of decimal places to round up value</param>
        internal PriceMonitoringQuestion(BlPriceMonitoringQuestion priceMonitoringQuestion, int numberOfDecimalPlaces) : base(priceMonitoringQuestion)
        {
            // There are two decimal place counts. NumberOfDecimalPlaces comes from the question
            // itself, and NumberOfDisplayDecimalPlaces comes from the caller and is used only for
            // display.
            _priceMonitoringQuestion = priceMonitoringQuestion;
            // This is set once here and never read back from the business layer question.
            NumberOfDisplayDecimalPlaces = numberOfDecimalPlaces;
        }

        /// <summary>
        /// Gets information about number of digits in integer part of value
        /// </summary>
        public int NumberOfDigits { get { return _priceMonitoringQuestion.NumberOfDigits; } }

        /// <summary>
        /// Gets the number of decimal places to round up value for display purposes
        /// </summary>
        public int NumberOfDisplayDecimalPlaces { get; }

        /// <summary>
        /// Gets information about number of digits in decimal part of value
        /// </summary>
        public int NumberOfDecimalPlaces { get { return _priceMonitoringQuestion.NumberOfDecimalPlaces; } }

        /// <summary>
        /// Gets information whether user can change value
        /// </summary>
        public bool IsReadOnly { get { return _priceMonitoringQuestion.IsReadOnly; } }

        /// <summary>
        /// Gets monitoring question sortability
        /// </summary>
        public override bool IsSortable { get { return true; } }

        /// <summary>
        /// Gets referenced BL price monitoring question
        /// </summary>
        internal BlPriceMonitoringQuestion BlPriceMonitoringQuestion { get { return _priceMonitoringQuestion; } }

        /// <summary>
        /// Any non-null answer counts as answered, including a zero price.
        /// </summary>
        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            var answer = await product.GetAnswerAsync(this);
            return answer != null;
        }
    }
}

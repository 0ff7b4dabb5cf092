using System;
using System.Threading.Tasks;
using BlTextMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.TextMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    /// <summary>
    /// Represents presentation text question.
    /// </summary>
    public class TextMonitoringQuestion : MonitoringQuestion
    {
        /// <summary>
        /// The same instance that the base class holds, kept with its specific type.
        /// </summary>
        private readonly BlTextMonitoringQuestion _textMonitoringQuestion;

        /// <summary>
        /// Constructor for paring BL text monitoring question to AL text monitoring question
        /// </summary>
        /// <param name="textMonitoringQuestion">BL text monitoring question</param>
        internal TextMonitoringQuestion(BlTextMonitoringQuestion textMonitoringQuestion)
            : base(textMonitoringQuestion)
        {
            _textMonitoringQuestion = textMonitoringQuestion;
        }

        /// <summary>
        /// Gives internal callers the text question with its specific type, without a cast.
        /// </summary>
        internal BlTextMonitoringQuestion BlTextMonitoringQuestion { get { return _textMonitoringQuestion; } }

        /// <summary>
        /// Gets monitoring question sortability
        /// </summary>
        public override bool IsSortable { get { return false; } }

        /// <summary>
        /// Text questions use a stricter test than the other types.
        /// </summary>
        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            string answer = await product.GetAnswerAsync(this);
            // Null, empty and whitespace-only answers all count as unanswered. For example, an
            // answer of three spaces is not treated as answered.
            return !String.IsNullOrWhiteSpace(answer);
        }
    }
}

using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlTextHistoricalAnswerMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.TextHistoricalAnswerMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    /// <summary>
    /// Represents historical answer info static column.
    /// </summary>
    public class HistoricalAnswerInfoTextStaticColumn : HistoricalAnswerStaticColumn
    {
        /// <summary>
        /// The business layer question whose earlier answers this column lists.
        /// </summary>
        private readonly BlTextHistoricalAnswerMonitoringQuestion _textMonitoringQuestion;
        /// <summary>
        /// The column position, used in UniqueIdentifier.
        /// </summary>
        private readonly int _index;

        /// <summary>
        /// Constructor for paring BL historical answer text to AL historical answer text.
        /// </summary>
        /// <param name="textMonitoringDateMonitoringQuestion">Business layer text historical answer static column.</param>
        /// <param name="index">Index of historical answer static column</param>
        internal HistoricalAnswerInfoTextStaticColumn(BlTextHistoricalAnswerMonitoringQuestion textMonitoringDateMonitoringQuestion, int index) : base(textMonitoringDateMonitoringQuestion)
        {
            _textMonitoringQuestion = textMonitoringDateMonitoringQuestion;
            _index = index;
        }

        /// <summary>
        /// Gets the collection of HistoricalAnswerInfo.
        /// </summary>
        /// <param name="product">product</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<HistoricalAnswerInfo<string>>> GetValueAsync(HistoricalMonitoringProduct product)
        {
            // A new list is built on every call. If the product has no earlier answers, an empty
            // collection is returned.
            var historicalAnswerInfos = new System.Collections.Generic.List<HistoricalAnswerInfo<string>>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Entries keep the order in which GetAnswer returns them. Null and empty texts are
                // kept.
                foreach (var answerInfo in product.MonitoringProduct.GetAnswer(_textMonitoringQuestion))
                {
                    historicalAnswerInfos.Add(new HistoricalAnswerInfo<string>(answerInfo));
                }
            });
            return new CollectionPresenter<HistoricalAnswerInfo<string>>(historicalAnswerInfos);
        }

        /// <summary>
        /// Gets the static column type.
        /// </summary>
        public override StaticColumnType StaticColumnType => StaticColumnType.HistoricalAnswerInfo;

        /// <summary>
        /// Gets the index.
        /// </summary>
        public override int Index => _index;
    }
}

using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlLogicalHistoricalAnswerMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.LogicalHistoricalAnswerMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    /// <summary>
    /// Represents historical answer info static column.
    /// </summary>
    public class HistoricalAnswerInfoLogicalStaticColumn : HistoricalAnswerStaticColumn
    {
        /// <summary>
        /// The business layer question whose earlier answers this column lists. PositiveValue also
        /// reads from it.
        /// </summary>
        private readonly BlLogicalHistoricalAnswerMonitoringQuestion _logicalMonitoringQuestion;
        /// <summary>
        /// The column position, used in UniqueIdentifier.
        /// </summary>
        private readonly int _index;

        /// <summary>
        /// Constructor for paring BL historical answer logical to AL historical answer logical.
        /// </summary>
        /// <param name="logicalMonitoringDateMonitoringQuestion">Business layer logical historical answer static column.</param>
        /// <param name="index">Index of historical answer static column</param>
        internal HistoricalAnswerInfoLogicalStaticColumn(BlLogicalHistoricalAnswerMonitoringQuestion logicalMonitoringDateMonitoringQuestion, int index) : base(logicalMonitoringDateMonitoringQuestion)
        {
            _logicalMonitoringQuestion = logicalMonitoringDateMonitoringQuestion;
            _index = index;
        }

        /// <summary>
        /// Gets the collection of HistoricalAnswerInfo.
        /// </summary>
        /// <param name="product">product</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<HistoricalAnswerInfo<bool?>>> GetValueAsync(HistoricalMonitoringProduct product)
        {
            // A new list is built on every call. If the product has no earlier answers, an empty
            // collection is returned.
            var historicalAnswerInfos = new System.Collections.Generic.List<HistoricalAnswerInfo<bool?>>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Entries keep the order in which GetAnswer returns them. Null values are kept, so
                // true, false and unanswered all appear.
                foreach (var answerInfo in product.MonitoringProduct.GetAnswer(_logicalMonitoringQuestion))
                {
                    historicalAnswerInfos.Add(new HistoricalAnswerInfo<bool?>(answerInfo));
                }
            });
            return new CollectionPresenter<HistoricalAnswerInfo<bool?>>(historicalAnswerInfos);
        }

        /// <summary>
        /// Gets the static column type.
        /// </summary>
        public override StaticColumnType StaticColumnType => StaticColumnType.HistoricalAnswerInfo;

        /// <summary>
        /// Gets the index.
        /// </summary>
        public override int Index => _index;

        /// <summary>
        /// Gets information whether positive value is positive
        /// </summary>
        public bool PositiveValue { get { return _logicalMonitoringQuestion.PositiveValue; } }
    }
}

using BlDecimalHistoricalAnswerMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.DecimalHistoricalAnswerMonitoringQuestion;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    /// <summary>
    /// Represents historical answer info static column.
    /// </summary>
    public class HistoricalAnswerInfoDecimalStaticColumn : HistoricalAnswerStaticColumn
    {
        /// <summary>
        /// The business layer question whose earlier answers this column lists.
        /// </summary>
        private readonly BlDecimalHistoricalAnswerMonitoringQuestion _decimalMonitoringQuestion;
        /// <summary>
        /// The column position, used in UniqueIdentifier.
        /// </summary>
        private readonly int _index;

        /// <summary>
        /// Constructor for paring BL historical answer decimal to AL historical answer decimal.
        /// </summary>
        /// <param name="decimalMonitoringDateMonitoringQuestion">Business layer decimal historical answer static column.</param>
        /// <param name="index">Index of historical answer static column</param>
        internal HistoricalAnswerInfoDecimalStaticColumn(BlDecimalHistoricalAnswerMonitoringQuestion decimalMonitoringDateMonitoringQuestion, int index) : base(decimalMonitoringDateMonitoringQuestion)
        {
            _decimalMonitoringQuestion = decimalMonitoringDateMonitoringQuestion;
            _index = index;
        }

        /// <summary>
        /// Gets the collection of HistoricalAnswerInfo.
        /// </summary>
        /// <param name="product">product</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<HistoricalAnswerInfo<decimal?>>> GetValueAsync(HistoricalMonitoringProduct product)
        {
            // A new list is built on every call. If the product has no earlier answers, an empty
            // collection is returned.
            var historicalAnswerInfos = new System.Collections.Generic.List<HistoricalAnswerInfo<decimal?>>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Entries keep the order in which GetAnswer returns them. Null values are kept,
                // unlike in the one from many column.
                foreach (var answerInfo in product.MonitoringProduct.GetAnswer(_decimalMonitoringQuestion))
                {
                    historicalAnswerInfos.Add(new HistoricalAnswerInfo<decimal?>(answerInfo));
                }
            });
            return new CollectionPresenter<HistoricalAnswerInfo<decimal?>>(historicalAnswerInfos);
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

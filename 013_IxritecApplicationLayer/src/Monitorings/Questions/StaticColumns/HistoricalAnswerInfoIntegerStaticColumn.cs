using BlIntegerHistoricalAnswerMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.IntegerHistoricalAnswerMonitoringQuestion;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    /// <summary>
    /// Represents historical answer info static column.
    /// </summary>
    public class HistoricalAnswerInfoIntegerStaticColumn : HistoricalAnswerStaticColumn
    {
        /// <summary>
        /// The business layer question whose earlier answers this column lists.
        /// </summary>
        private readonly BlIntegerHistoricalAnswerMonitoringQuestion _integermMonitoringQuestion;
        /// <summary>
        /// The column position, used in UniqueIdentifier.
        /// </summary>
        private readonly int _index;

        /// <summary>
        /// Constructor for paring BL historical answer integer to AL historical answer integer.
        /// </summary>
        /// <param name="integerMonitoringDateMonitoringQuestion">Business layer integer historical answer static column.</param>
        /// <param name="index">Index of historical answer static column</param>
        internal HistoricalAnswerInfoIntegerStaticColumn(BlIntegerHistoricalAnswerMonitoringQuestion integerMonitoringDateMonitoringQuestion, int index) : base(integerMonitoringDateMonitoringQuestion)
        {
            _integermMonitoringQuestion = integerMonitoringDateMonitoringQuestion;
            _index = index;
        }

        /// <summary>
        /// Gets the collection of HistoricalAnswerInfo.
        /// </summary>
        /// <param name="product">product</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<HistoricalAnswerInfo<int?>>> GetValueAsync(HistoricalMonitoringProduct product)
        {
            // A new list is built on every call. If the product has no earlier answers, an empty
            // collection is returned.
            var historicalAnswerInfos = new System.Collections.Generic.List<HistoricalAnswerInfo<int?>>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Entries keep the order in which GetAnswer returns them. Null values are kept.
                foreach (var answerInfo in product.MonitoringProduct.GetAnswer(_integermMonitoringQuestion))
                {
                    historicalAnswerInfos.Add(new HistoricalAnswerInfo<int?>(answerInfo));
                }
            });
            return new CollectionPresenter<HistoricalAnswerInfo<int?>>(historicalAnswerInfos);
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

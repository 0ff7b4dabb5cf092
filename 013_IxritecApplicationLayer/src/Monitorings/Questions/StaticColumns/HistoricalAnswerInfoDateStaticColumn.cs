using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlDateHistoricalAnswerMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.DateHistoricalAnswerMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    /// <summary>
    /// Represents historical answer info static column.
    /// </summary>
    public class HistoricalAnswerInfoDateStaticColumn : HistoricalAnswerStaticColumn
    {
        /// <summary>
        /// The business layer question whose earlier answers this column lists.
        /// </summary>
        private readonly BlDateHistoricalAnswerMonitoringQuestion _datemMonitoringQuestion;
        /// <summary>
        /// The position of this column among the historical columns. Together with the question id
        /// it forms UniqueIdentifier.
        /// </summary>
        private readonly int _index;

        /// <summary>
        /// Constructor for paring BL historical answer date to AL historical answer date.
        /// </summary>
        /// <param name="dateMonitoringQuestion">Business layer date historical answer static column.</param>
        /// <param name="index">Index of historical answer static column</param>
        internal HistoricalAnswerInfoDateStaticColumn(BlDateHistoricalAnswerMonitoringQuestion dateMonitoringQuestion, int index) : base(dateMonitoringQuestion)
        {
            _datemMonitoringQuestion = dateMonitoringQuestion;
            _index = index;
        }

        /// <summary>
        /// Gets the collection of HistoricalAnswerInfo.
        /// </summary>
        /// <param name="product">product</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<HistoricalAnswerInfo<System.DateTime?>>> GetValueAsync(HistoricalMonitoringProduct product)
        {
            // A new list is built on every call. If the product has no earlier answers, an empty
            // collection is returned.
            var historicalAnswerInfos = new System.Collections.Generic.List<HistoricalAnswerInfo<System.DateTime?>>();
            // The answers are read inside the scheduled work, and the list is only returned after
            // that work has finished.
            await CustomTaskScheduler.Schedule(() =>
            {
                // Entries keep the order in which GetAnswer returns them. Entries with a null date
                // value are kept as they are.
                foreach (var answerInfo in product.MonitoringProduct.GetAnswer(_datemMonitoringQuestion))
                {
                    historicalAnswerInfos.Add(new HistoricalAnswerInfo<System.DateTime?>(answerInfo));
                }
            });
            return new CollectionPresenter<HistoricalAnswerInfo<System.DateTime?>>(historicalAnswerInfos);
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

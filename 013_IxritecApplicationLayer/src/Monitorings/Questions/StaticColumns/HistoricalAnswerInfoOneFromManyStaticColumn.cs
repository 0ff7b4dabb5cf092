using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlOneFromManyHistoricalAnswerMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.OneFromManyHistoricalAnswerMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    /// <summary>
    /// Represents historical answer info static column.
    /// </summary>
    public class HistoricalAnswerInfoOneFromManyStaticColumn : HistoricalAnswerStaticColumn
    {
        /// <summary>
        /// The business layer question whose earlier answers this column lists.
        /// </summary>
        private readonly BlOneFromManyHistoricalAnswerMonitoringQuestion _oneFromManyMonitoringQuestion;
        /// <summary>
        /// The column position, used in UniqueIdentifier.
        /// </summary>
        private readonly int _index;

        /// <summary>
        /// Constructor for paring BL historical answer one from many to AL historical answer one from many.
        /// </summary>
        /// <param name="oneFromManyMonitoringDateMonitoringQuestion">Business layer one from many historical answer static column.</param>
        /// <param name="index">Index of historical answer static column</param>
        internal HistoricalAnswerInfoOneFromManyStaticColumn(BlOneFromManyHistoricalAnswerMonitoringQuestion oneFromManyMonitoringDateMonitoringQuestion, int index) : base(oneFromManyMonitoringDateMonitoringQuestion)
        {
            _oneFromManyMonitoringQuestion = oneFromManyMonitoringDateMonitoringQuestion;
            _index = index;
        }

        /// <summary>
        /// Gets the collection of HistoricalAnswerInfo.
        /// </summary>
        /// <param name="product">product</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<HistoricalAnswerInfo<OneFromManyMonitoringQuestionOption>>> GetValueAsync(HistoricalMonitoringProduct product)
        {
            // A new list is built on every call, so it can be empty even when earlier answers
            // exist.
            var historicalAnswerInfos = new System.Collections.Generic.List<HistoricalAnswerInfo<OneFromManyMonitoringQuestionOption>>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Answers with no selected option are dropped. A null option cannot be wrapped
                // into an option object that is meaningful to compare. For example, three stored
                // answers with one null option give two entries.
                foreach (var answerInfo in product.MonitoringProduct.GetAnswer(_oneFromManyMonitoringQuestion).Where(x => x.Item2 != null))
                {
                    // The stored option is wrapped in a new tuple that keeps the original date.
                    var monitoringQuestionOption =
                        new Tuple<DateTime, OneFromManyMonitoringQuestionOption>(
                            answerInfo.Item1,
                            new OneFromManyMonitoringQuestionOption(answerInfo.Item2));
                    historicalAnswerInfos.Add(new HistoricalAnswerInfo<OneFromManyMonitoringQuestionOption>(monitoringQuestionOption));
                }
            });
            return new CollectionPresenter<HistoricalAnswerInfo<OneFromManyMonitoringQuestionOption>>(historicalAnswerInfos);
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

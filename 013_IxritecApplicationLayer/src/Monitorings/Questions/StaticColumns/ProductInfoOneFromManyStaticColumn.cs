/*
 * Product-info column for one-from-many questions. It reads a product's chosen option and the
 * question's full option list on the custom task scheduler. Each one is wrapped in an
 * application-layer option type, and the full list is returned inside a collection presenter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    using OneFromManyMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.OneFromManyMonitoringQuestion;

    public class ProductInfoOneFromManyStaticColumn : StaticColumn
    {
        private readonly OneFromManyMonitoringQuestion _oneFromManyMonitoringDateMonitoringQuestion;

        internal ProductInfoOneFromManyStaticColumn(OneFromManyMonitoringQuestion oneFromManyMonitoringDateMonitoringQuestion) : base(oneFromManyMonitoringDateMonitoringQuestion)
        {


            _oneFromManyMonitoringDateMonitoringQuestion = oneFromManyMonitoringDateMonitoringQuestion;
        }

        /// <summary>
        /// A wrapper is created only when the answer is non-null. With no answer, the task returns
        /// null instead of an empty option.
        /// </summary>
        public async Task<OneFromManyMonitoringQuestionOption> GetValueAsync(HistoricalMonitoringProduct product)
        {
            OneFromManyMonitoringQuestionOption result = null;
            await CustomTaskScheduler.Schedule(() => {
                var answer = product.MonitoringProduct.GetAnswer(_oneFromManyMonitoringDateMonitoringQuestion);
                if (answer != null) result = new OneFromManyMonitoringQuestionOption(answer);
            });
            return result;
        }
        public override StaticColumnType StaticColumnType => StaticColumnType.ProductInfo;

        /// <summary>
        /// The list is filled inside the scheduled action in the question's own option order. The
        /// presenter is built only after the await, so it sees the completed list. A question with
        /// no options gives an empty presenter.
        /// </summary>
        public async Task<CollectionPresenter<OneFromManyMonitoringQuestionOption>> GetQuestionOptionsAsync()

        {
            var options = new List<OneFromManyMonitoringQuestionOption>();
            await CustomTaskScheduler.Schedule(() => {
                foreach (var option in _oneFromManyMonitoringDateMonitoringQuestion.QuestionOptions)
                {
                    options.Add(new OneFromManyMonitoringQuestionOption(option));
                }
            });
            return new CollectionPresenter<OneFromManyMonitoringQuestionOption>(options);
        }


    }
}

/*
 * Defines a product filter whose available values are monitoring answer items and whose selected
 * value is one question item. Applying it restricts products by what that historical monitoring
 * answer recorded for the question, compared with the chosen yes/no answer. ExecuteSetFilter uses
 * the question's DataType to cast it back to its concrete type. It then passes the business-layer
 * question, the answer's internal id and the converted answer to the filter builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public class MonitoringProductFilter : OrderProductFilter<MonitoringFilterQuestionItem, MonitoringFilterAnswerItem>
    {
        internal MonitoringProductFilter(IEnumerable<MonitoringFilterAnswerItem> availableValues)
            : base(OrderProductFilterType.RelatedMonitoring, availableValues, GetIsActive, ExecuteSetFilter) { }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Reads the answer id through .Value, so the historical answer must carry an id. A
        /// DataType outside the three cases leaves the builder unchanged.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filterBuilder, Order order, MonitoringFilterQuestionItem item)
        {
            switch (item.MonitoringQuestion.DataType)
            {
                case Ixritec.ApplicationLayer.Monitorings.MonitoringQuestionDataType.Logical:
                {
                    // The cast matches the DataType case, since a question item is built only from
                    // the matching question class.
                    filterBuilder.FilterProductsFromMonitoringAnswerWithAnswer(item.HistoricalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringAnswerInternalId.Value,
                        ((Ixritec.ApplicationLayer.Monitorings.Questions.LogicalMonitoringQuestion)item.MonitoringQuestion).BlLogicalMonitoringQuestion, ConvertAnswerValue(item.Answer));
                    break;
                }
                case Ixritec.ApplicationLayer.Monitorings.MonitoringQuestionDataType.OutOfStock:
                {
                    // Out-of-stock and distribution questions pass AnswerBeforeAnswerFromDigitalMerchandising as the preferred
                    // answer type; logical questions pass none.
                    filterBuilder.FilterProductsFromMonitoringAnswerWithAnswer(item.HistoricalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringAnswerInternalId.Value,
                        ((Ixritec.ApplicationLayer.Monitorings.Questions.OutOfStockMonitoringQuestion)item.MonitoringQuestion).BlOutOfStockMonitoringQuestion, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising, ConvertAnswerValue(item.Answer));
                    break;
                }
                case Ixritec.ApplicationLayer.Monitorings.MonitoringQuestionDataType.Distribution:
                {
                    filterBuilder.FilterProductsFromMonitoringAnswerWithAnswer(item.HistoricalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringAnswerInternalId.Value,
                        ((Ixritec.ApplicationLayer.Monitorings.Questions.DistributionMonitoringQuestion)item.MonitoringQuestion).BlDistributionMonitoringQuestion, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising, ConvertAnswerValue(item.Answer));
                    break;
                }
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Passed to the base as its activity test: active once a question item is selected.
        /// </summary>
        private static bool GetIsActive(MonitoringFilterQuestionItem item)
        {
            return item != null;
        }

        /// <summary>
        /// Yes gives true, No gives false, and any other value gives null, which is passed to the
        /// builder unchanged.
        /// </summary>
        private static bool? ConvertAnswerValue(MonitoringBoolAnswer answer)
        {
            bool? convertedAnswer = null;

            switch (answer)
            {
                case MonitoringBoolAnswer.Yes:
                    convertedAnswer = true;
                    break;
                case MonitoringBoolAnswer.No:
                    convertedAnswer = false;
                    break;
            }

            return convertedAnswer;
        }
    }
}

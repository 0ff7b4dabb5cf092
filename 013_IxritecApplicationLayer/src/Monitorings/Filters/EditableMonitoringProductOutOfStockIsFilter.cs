/*
 * A yes/no filter that, when switched on, restricts monitoring products to those whose answer to
 * the wrapped question is true. The question reaches the static callback through the constructor
 * lambda because the base constructor runs before the field is assigned.
 */
using System.Threading.Tasks;
using System.Linq;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Monitorings;
using OutOfStockMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OutOfStockMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class EditableMonitoringProductOutOfStockIsFilter : EditableMonitoringProductLogicalFilter
	{
		private readonly OutOfStockMonitoringQuestion _monitoringQuestion;

		internal EditableMonitoringProductOutOfStockIsFilter(OutOfStockMonitoringQuestion monitoringQuestion)
			: base(EditableMonitoringProductFilterType.OutOfStockIs, filter => ExecuteSetFilter(filter, monitoringQuestion))
		{
			_monitoringQuestion = monitoringQuestion;
		}

		public OutOfStockMonitoringQuestion MonitoringQuestion => _monitoringQuestion;
		internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, OutOfStockMonitoringQuestion monitoringQuestion)
		{
			filter.FilterProductsWithAnswer(monitoringQuestion.BlOutOfStockMonitoringQuestion, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising, true);
			// No asynchronous work is done here; a completed task satisfies the callback
			// signature.
			return Task.FromResult(0);
		}
	}
}

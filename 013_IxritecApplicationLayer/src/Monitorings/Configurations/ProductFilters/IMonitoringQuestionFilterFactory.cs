using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Questions.ActionColumns;
using Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
	/// <summary>
	/// exists to deal with dependency injection problem between MonitoringProductFilter and
	/// classes discerning existence of filters based on input parameters
	/// basically circumvents the need to have "class MonitoringProductFilter : IMonitoringProductFilterFactory" by
	/// transferring the responsibility to whoever wants to obtain an instance of MonitoringProductFilter via this factory
	/// </summary>
	/// <typeparam name="T">type of return value from creation methods</typeparam>
	internal interface IMonitoringQuestionFilterFactory<T>
	{
		/// <summary>
		/// Each method returns T, so one implementation can build filters of any result type. The
		/// caller picks T when it asks for an instance.
		/// </summary>
		T CreateLogicalQuestionFilter(MonitoringQuestion question);

		/// <summary>
		/// The options list is passed in separately from the question, so the filter uses only the
		/// options the caller chose to give it.
		/// </summary>
		T CreateOneFromManyQuestionFilter(
			OneFromManyMonitoringQuestion oneFromManyMonitoringQuestion,
			List<OneFromManyMonitoringQuestionOption> options);

		/// <summary>
		/// The codelist items are supplied by the caller, not read from the static column.
		/// </summary>
		T CreateTextStaticColumnFilter(
			ProductInfoTextStaticColumn textStaticColumn,
			List<CodelistItem> codelistItems);
	}
}

/*
 * Wraps a list of LocationSummary rows in a CollectionPresenter and adds the question names and
 * grand totals that belong to the whole list. The totals are passed in by the caller, not summed
 * from the rows here. Whoever builds this object must keep them consistent with the rows.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations
{
	public class LocationSummaryCollectionPresenter : CollectionPresenter<LocationSummary>
	{
		private readonly int totalSumPosMaterials;
		private readonly int totalSumElements;
		private readonly int totalSumProducts;
		private readonly IEnumerable<decimal> totalSumQuestions;
		/// <summary>
		/// Labels for the per-question decimal totals; passed through unchanged.
		/// </summary>
		private readonly IEnumerable<string> _questionNames;

		internal LocationSummaryCollectionPresenter(
			List<LocationSummary> locationSummaries,
			IEnumerable<string> questionNames,
			int totalSumPosMaterials,
			int totalSumElements,
			int totalSumProducts,
			IEnumerable<decimal> totalSumQuestions)
			: base(locationSummaries)
		{
			_questionNames = questionNames;
			this.totalSumPosMaterials = totalSumPosMaterials;
			this.totalSumElements = totalSumElements;
			this.totalSumProducts = totalSumProducts;
			this.totalSumQuestions = totalSumQuestions;
		}

		public IEnumerable<string> QuestionNames { get { return _questionNames; } }

		public int TotalSumPosMaterial { get { return totalSumPosMaterials; } }

		public int TotalSumElement { get { return totalSumElements; } }

		public int TotalSumProduct { get { return totalSumProducts; } }

		public IEnumerable<decimal> TotalSumQuestions { get { return totalSumQuestions; } }
	}
}

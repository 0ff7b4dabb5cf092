/*
 * Holds one location's figures for a summary view: counts of POS materials, elements and products,
 * plus one decimal per question. All of these are fixed at construction. Only the area name is
 * read later, on request, from the wrapped business-layer location through CustomTaskScheduler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations
{
	public class LocationSummary
	{
		private readonly Ixritec.BusinessLayer.Locations.Location _location;
		private readonly int _sumPosMaterials;
		private readonly int _sumElements;
		private readonly int _sumProducts;
		private readonly IEnumerable<decimal> _sumQuestions;

		internal LocationSummary(Ixritec.BusinessLayer.Locations.Location location, int sumPosMaterials, int sumElements, int sumProducts, IEnumerable<decimal> sumQuestions)
		{
			_location = location;
			_sumPosMaterials = sumPosMaterials;
			_sumElements = sumElements;
			_sumProducts = sumProducts;
			_sumQuestions = sumQuestions;
		}

		internal Ixritec.BusinessLayer.Locations.Location BlLocation { get { return _location; } }

		public int SumPosMaterial { get { return _sumPosMaterials; } }

		public int SumElement { get { return _sumElements; } }

		public int SumProduct { get { return _sumProducts; } }

		public IEnumerable<decimal> SumQuestions { get { return _sumQuestions; } }

		public async Task<string> GetAreaNameAsync()
		{
			// Stays null until the scheduled lambda runs; the await ensures the assignment has
			// happened before the value is returned.
			string area = null;
			await CustomTaskScheduler.Schedule(() =>
				area = _location.Area.Name
			);
			return area;
		}
	}
}

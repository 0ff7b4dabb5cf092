using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.FactSheet
{
	/// <summary>
	/// Interface for providing a loading operation of the period between data preparations for the customer fact sheets
	/// </summary>
	public interface IFactSheetLivetimeService
	{
		/// <summary>
		/// Retrieves time period between data preparations for the customer fact sheets
		/// </summary>
		Task<TimeSpan> GetFactSheetLivetimeAsync();
	}
}

using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.FactSheet
{
	// The interface intentionally has internal modifier for not to access it from outside official API

	/// <summary>
	/// Interface for providing the network operations of the customer fact sheets
	/// </summary>
	internal interface IFactSheetRemoteStorageService
	{
		/// <summary>
		/// Downloads a customer fact sheet from the network location to the local temporary file system
		/// </summary>
		/// <param name="folder">Local device temporary folder as a temporary location in which the fact sheet should be downloaded</param>
		/// <param name="customerId"><see cref="Ixritec.Base.Domains.Customers.Customer"/>CustomerID to the parent folder</param>
		/// <param name="cancellation">Token that propagates the notification that operations should be canceled</param>
		/// <returns>The file downloaded from the network, if a file exists there. Otherwise, null</returns>
		Task<IFile?> DownloadFactSheetToFileAsync(IFolder folder, string customerId, CancellationToken cancellation = default);
	}
}

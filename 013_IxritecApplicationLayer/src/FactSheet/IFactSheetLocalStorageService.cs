using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.FactSheet
{
	// The interface intentionally has internal modifier for not to access it from outside official API

	/// <summary>
	/// Interface for providing operations of client-side storage of the customer fact sheets
	/// </summary>
	internal interface IFactSheetLocalStorageService
	{
		/// <summary>
		/// Retrieves the device's temporary directory
		/// </summary>
		IFolder TempFolder { get; }

		/// <summary>
		/// Checks whether the fact sheet is fresh
		/// <br/> A fresh fact sheet is a fact sheet loaded from the network within last factSheetLivetimeHours hours
		/// </summary>
		/// <param name="customerId"><see cref="Ixritec.Base.Domains.Customers.Customer"/>CustomerID to the parent folder</param>
		/// <param name="cancellationToken">Token that propagates the notification that operations should be canceled</param>
		Task<bool> IsFactSheetFreshAsync(string customerId, CancellationToken cancellationToken = default);

		/// <summary>
		/// Accesses the customer fact sheet
		/// </summary>
		/// <param name="customerId"><see cref="Ixritec.Base.Domains.Customers.Customer"/>CustomerID to the parent folder</param>
		/// <param name="cancellationToken">Token that propagates the notification that operations should be canceled</param>
		/// <returns>null if the customer fact sheet file does not exist according to file name</returns>
		Task<IFile> GetFactSheetAsync(string customerId, CancellationToken cancellationToken = default);

		/// <summary>
		/// Saves the fact sheet downloaded from the network
		/// </summary>
		/// <param name="customerId"><see cref="Ixritec.Base.Domains.Customers.Customer"/>CustomerID to the parent folder</param>
		/// <param name="factSheetTemporaryFile">Fact Sheet file temporary location in the device file system</param>
		/// <param name="cancellationToken">Token that propagates the notification that operations should be canceled</param>
		Task SaveNewFactSheetAsync(string customerId, IFile factSheetTemporaryFile, CancellationToken cancellationToken = default);

		/// <summary>
		/// Copies the customer fact sheet to temp folder
		/// </summary>
		/// <param name="factSheetfile">Customer FactSheet file in the storage folder</param>
		Task<IFile> CopyToTempFolderAsync(IFile factSheetfile, CancellationToken cancellationToken = default);

		/// <summary>
		/// Deletes all the customer fact sheets files and directories
		/// </summary>
		/// <param name="cancellationToken">Token that propagates the notification that operations should be canceled</param>
		Task RemoveFactSheetsAsync(CancellationToken cancellationToken = default);
	}
}

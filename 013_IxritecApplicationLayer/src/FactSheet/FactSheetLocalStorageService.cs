/*
 * Stores at most one downloaded fact sheet per customer, under
 * WorkingFolder/FactSheets/{customerId} of the session. GetFactSheetAsync takes the first file in
 * that folder. SaveNewFactSheetAsync first empties the folder, which keeps that choice
 * unambiguous. IsFactSheetFreshAsync compares the file's age with the lifetime that the injected
 * service supplies. RemoveFactSheetsAsync drops the sheets of every customer at once.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.FactSheet
{
	/// <summary>
	/// Keeps the last downloaded fact sheet of each customer in a "FactSheets" subfolder of the
	/// session working folder, one folder per customer id.
	/// </summary>
	internal class FactSheetLocalStorageService : IFactSheetLocalStorageService
	{
		const string FactSheetsRootFolderName = "FactSheets";

		readonly IFactSheetLivetimeService _livetimeService;

		/// <summary>
		/// The parameterless constructor uses the default lifetime service; the other constructor
		/// lets a different one be passed in.
		/// </summary>
		internal FactSheetLocalStorageService()
			: this(new FactSheetLivetimeService())
		{
		}

		internal FactSheetLocalStorageService(IFactSheetLivetimeService livetimeService)
		{
			_livetimeService = livetimeService;
		}

		public IFolder TempFolder => ApplicationSessionContext.Instance.TempFolder;

		public async Task<bool> IsFactSheetFreshAsync(string customerId, CancellationToken cancellationToken = default)
		{
			var factSheet = await GetFactSheetAsync(customerId, cancellationToken);
			if (factSheet == null)
			{
				return false;
			}

			var livetime = await _livetimeService.GetFactSheetLivetimeAsync();
			// The comparison is strict. With a lifetime of 24 hours, a sheet created 20 hours ago
			// is fresh, while one exactly 24 hours old is not.
			return DateTimeOffset.Now - factSheet.DateCreated < livetime;
		}

		public async Task<IFile> GetFactSheetAsync(string customerId, CancellationToken cancellationToken = default)
		{
			// Even this read goes through CreateFolderAsync, so the folders are requested on every
			// call. The result is null when the customer folder holds no file.
			var customerFolder = await GetCustomerFolderAsync(customerId, cancellationToken);
			return (await customerFolder.GetFilesAsync(cancellationToken)).FirstOrDefault();
		}

		/// <summary>
		/// Replaces the customer's stored fact sheet with a copy of the downloaded file.
		/// </summary>
		public async Task SaveNewFactSheetAsync(string customerId, IFile factSheetTemporaryFile, CancellationToken cancellationToken = default)
		{
			var customerFolder = await GetCustomerFolderAsync(customerId, cancellationToken);
			// Every old file is deleted before the copy, so the folder ends up holding only the
			// new sheet.
			foreach (var oldFile in await customerFolder.GetFilesAsync(cancellationToken))
			{
				await oldFile.DeleteAsync(cancellationToken);
			}

			await factSheetTemporaryFile.CopyAsync(customerFolder, factSheetTemporaryFile.Name, true, cancellationToken);
		}

		public async Task<IFile> CopyToTempFolderAsync(IFile factSheetfile, CancellationToken cancellationToken = default)
		{
			await factSheetfile.CopyAsync(TempFolder, factSheetfile.Name, true, cancellationToken);
			// Returns the copy fetched back by name from the temp folder, not the source file.
			return await TempFolder.GetFileAsync(factSheetfile.Name, cancellationToken);
		}

		public async Task RemoveFactSheetsAsync(CancellationToken cancellationToken = default)
		{
			// TryGetFolderAsync is used so that removal does not create the root folder when none
			// exists.
			var rootFolder = await ApplicationSessionContext.Instance.WorkingFolder.TryGetFolderAsync(FactSheetsRootFolderName, cancellationToken);
			if (rootFolder != null)
			{
				await rootFolder.DeleteAsync(cancellationToken);
			}
		}

		async Task<IFolder> GetCustomerFolderAsync(string customerId, CancellationToken cancellationToken)
		{
			var rootFolder = await ApplicationSessionContext.Instance.WorkingFolder.CreateFolderAsync(FactSheetsRootFolderName, cancellationToken);
			return await rootFolder.CreateFolderAsync(customerId, cancellationToken);
		}
	}
}

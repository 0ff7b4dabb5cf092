/*
 * Downloads a sales-folder blob into a given file. It passes the file, name and cancellation token
 * to the Downloader, adding the session's server base path and the fixed "SalesFolder" argument.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;
using IFile = DalleZo.Core.Interfaces.IO.IFile;

namespace Ixritec.ApplicationLayer.SalesFolder
{
	internal class SalesFolderRemoteStorageService : ISalesFolderRemoteStorageService
	{
		private readonly Downloader _downloader;

		internal SalesFolderRemoteStorageService(Downloader downloader)
		{
			_downloader = downloader;
		}

		public async Task DownloadSalesFolderToFileAsync(IFile file, string assembledFileName,CancellationToken cancellation)
		{
			await _downloader.DownloadBlobToFile(file, assembledFileName, ApplicationSessionContext.Instance.ServerBasePath, "SalesFolder",cancellation);
		}
	}
}

/*
 * Contract for downloading a sales folder document, named by its assembled file name, into a file
 * the caller supplies; a cancellation token is required.
 */
using Ixritec.BusinessLayer.SalesFolder;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    interface ISalesFolderRemoteStorageService 
    {
        Task DownloadSalesFolderToFileAsync(IFile file, string assembledFileName, CancellationToken cancellationToken);
    }
}

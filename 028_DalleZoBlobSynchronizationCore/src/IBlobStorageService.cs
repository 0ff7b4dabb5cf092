/*
 * Contract for remote blob operations: download to a file, upload from a file, from a file under a
 * given name or from a stream, delete by name, and list metadata by a name prefix. Every method
 * takes the same context: a base URL, a StorageConnectionResult like the one
 * IBlobStorageUrlProvider returns, the certificate and credential in NetworkCommunicationParams,
 * and a cancellation token. All operations are asynchronous. Only the metadata listing returns
 * data; the others complete a plain Task.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using DalleZo.StorageManager.Contract;

namespace DalleZo.BlobSynchronization.Core {
	public interface IBlobStorageService {

		Task DownloadBlobAsync(IFile file, string baseUrl, StorageConnectionResult storageServiceConnectionData, NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken);

		Task UploadBlobAsync(IFile file, string baseUrl, StorageConnectionResult storageServiceConnectionData, NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken);

		Task UploadBlobAsync(IFile file, string fileName, string baseUrl, StorageConnectionResult storageServiceConnectionData, NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken);

		/// <summary>
		/// A Stream carries no name of its own, so this overload needs fileName to identify the
		/// target blob.
		/// </summary>
		Task UploadBlobAsync(Stream stream, string fileName, string baseUrl, StorageConnectionResult storageServiceConnectionData, NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken);

		Task DeleteBlobAsync(string fileName, string baseUrl, StorageConnectionResult storageServiceConnectionData, NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken);

		Task<BlobMetadataResponse> GetBlobsMetadataAsync(string searchPrefix, string baseUrl, StorageConnectionResult storageServiceConnectionData, NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken);
	}
}

/*
 * Contract that resolves a storage connection result for a session and URL with a requested
 * permission string. Every argument before the optional object type, which defaults to "Blob", is
 * required.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces;
using DalleZo.Core.Interfaces.IO;
using DalleZo.StorageManager.Contract;

namespace DalleZo.BlobSynchronization.Core {
	public interface IBlobStorageUrlProvider {

		/// <summary>
		/// The optional objectType must come last, so permissionString follows the cancellation
		/// token.
		/// </summary>
		Task<StorageConnectionResult> GetBlobStorageServiceUrlAsync(Guid sessionId, string url, NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken, string permissionString, string objectType = "Blob");
	}
}

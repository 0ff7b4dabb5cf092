/*
 * Disposable client that uploads a whole package stream in one asynchronous call.
 */
namespace DalleZo.IssueReporter.Core.StorageServices
{
	using System;
	using System.IO;
	using System.Threading.Tasks;

	public interface IAmazonStorageClient : IDisposable
	{
		Task UploadAsync(Stream packageStream);
	}
}

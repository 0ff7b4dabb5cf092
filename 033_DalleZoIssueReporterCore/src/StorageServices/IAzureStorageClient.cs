namespace DalleZo.IssueReporter.Core.StorageServices
{
	using System;
	using System.IO;
	using System.Threading.Tasks;

	/// <summary>
	/// Uploads a package whole, or block by block followed by one commit of the blocks.
	/// </summary>
	public interface IAzureStorageClient : IDisposable
	{
		Task UploadAsync(Stream packageStream);

		Task UploadBlockAsync(Stream subStream);

		Task CommitBlocksAsync();
	}
}

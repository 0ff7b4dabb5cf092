/*
 * Builds upload, download, delete and list URLs by filling a storage connection URL template with
 * a file name or prefix.
 */
namespace DalleZo.StorageManager.Contract.UrlLinkCreator
{
    public interface IUrlLinkCreator
    {
        string CreateUploadUrl(string storageConnectionUrl, string fileName);

        string CreateDownloadUrl(string storageConnectionUrl, string fileName);

        string CreateDeleteUrl(string storageConnectionUrl, string fileName);

        string CreateListUrl(string storageConnectionUrl, string prefix);
    }
}

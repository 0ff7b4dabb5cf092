/*
 * Builds string URIs for upload, download and delete, each from the same SalesFolderParams.
 */
namespace Ixritec.SalesFolderService.Client.Core.UriCreating
{
    public interface ISalesFolderUriCreator
    {
        string CreateUploadUri(SalesFolderParams salesFolderParams);

        string CreateDownloadUri(SalesFolderParams salesFolderParams);

        string CreateDeleteUri(SalesFolderParams salesFolderParams);
    }
}

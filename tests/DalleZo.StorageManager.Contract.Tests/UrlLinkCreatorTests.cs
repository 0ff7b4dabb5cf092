/*
 * Checks the URLs that the link creator factory builds from a storage template for each storage
 * type. On-premise templates get the base URL, a method name and a query parameter. Azure
 * templates keep their SAS query and either put the file name into the path or add list
 * parameters.
 */
using DalleZo.StorageManager.Contract;
using DalleZo.StorageManager.Contract.UrlLinkCreator;
using Xunit;

namespace DalleZo.StorageManager.Contract.Tests
{
    public class UrlLinkCreatorTests
    {
        [Fact]
        public void OnPremiseLinksFillBaseUrlMethodAndFileName()
        {
            var connection = new StorageConnectionResult { Type = StorageType.OnPremise, Url = "%baseUrl%%MethodName%%MethodParameter%&token=abc" };
            var creator = new UrlLinkCreatorFactory().Create(connection.Type, "http://127.0.0.1:5000/storage");

            // %baseUrl% becomes the given base, and the two method placeholders become
            // /FileWithToken?fileName=... for a download or /FilesMetadataWithToken?prefix=... for
            // a list; the trailing token query is kept.
            Assert.Equal("http://127.0.0.1:5000/storage/FileWithToken?fileName=M_20260101_x.jpeg&token=abc", creator.CreateDownloadUrl(connection.Url, "M_20260101_x.jpeg"));
            Assert.Equal("http://127.0.0.1:5000/storage/FilesMetadataWithToken?prefix=M_&token=abc", creator.CreateListUrl(connection.Url, "M_"));
        }

        [Fact]
        public void AzureLinksPutTheFileIntoThePathAndKeepTheSasToken()
        {
            var connection = new StorageConnectionResult { Type = StorageType.Azure, Url = "https://account.blob.core.windows.net/container%UrlAdditional%sv=1&sig=s" };
            // For Azure the base URL argument plays no part, because the template already holds
            // the account and container.
            var creator = new UrlLinkCreatorFactory().Create(connection.Type, "ignored");

            Assert.Equal("https://account.blob.core.windows.net/container/a.jpeg?sv=1&sig=s", creator.CreateDownloadUrl(connection.Url, "a.jpeg"));
            // For a list, %UrlAdditional% becomes ?restype=container&comp=list&prefix=M_& so that
            // the SAS parameters follow.
            Assert.Equal("https://account.blob.core.windows.net/container?restype=container&comp=list&prefix=M_&sv=1&sig=s", creator.CreateListUrl(connection.Url, "M_"));
        }
    }
}

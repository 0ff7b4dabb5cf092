/*
 * Fills an Azure connection URL by swapping %UrlAdditional% for either a file path or a list
 * query. Upload, download and delete return the same URL for the same inputs. If a template lacks
 * the macro, it comes back unchanged.
 */
namespace DalleZo.StorageManager.Contract.UrlLinkCreator
{
    public class UrlAzureLinkCreator :  IUrlLinkCreator
    {
        public string CreateUploadUrl(string storageConnectionUrl, string fileName)
        {
            // Expansion happens in two steps. Template "acct/c%UrlAdditional%sig=x" first becomes
            // "acct/c/%MethodParameter%?sig=x", then "acct/c/a.txt?sig=x" for fileName "a.txt".
            // Reversing the steps would leave the macro unfilled.
            return storageConnectionUrl
                .Replace(Definitions.UrlAdditionalMacro, Definitions.BlobActionUriParameter)
                .Replace(Definitions.MacroMethodParameter, fileName);
        }

        public string CreateDownloadUrl(string storageConnectionUrl, string fileName)
        {
            return storageConnectionUrl
                .Replace(Definitions.UrlAdditionalMacro, Definitions.BlobActionUriParameter)
                .Replace(Definitions.MacroMethodParameter, fileName);
        }

        public string CreateDeleteUrl(string storageConnectionUrl, string fileName)
        {
            return storageConnectionUrl
                .Replace(Definitions.UrlAdditionalMacro, Definitions.BlobActionUriParameter)
                .Replace(Definitions.MacroMethodParameter, fileName);
        }

        public string CreateListUrl(string storageConnectionUrl, string prefix)
        {
            // Here the prefix goes into the query through string.Format instead. Prefix "in/"
            // turns "acct/c%UrlAdditional%sig=x" into
            // "acct/c?restype=container&comp=list&prefix=in/&sig=x".
            return storageConnectionUrl
                .Replace(Definitions.UrlAdditionalMacro, string.Format(Definitions.ListOfBlobsUriParameterWithPrefix, prefix));
        }
    }
}

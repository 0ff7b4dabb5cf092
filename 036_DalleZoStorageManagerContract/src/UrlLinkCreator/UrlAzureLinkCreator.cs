namespace DalleZo.StorageManager.Contract.UrlLinkCreator
{
    /// <summary>
    /// Expects the connection URL to contain UrlAdditionalMacro where the file path and query go.
    /// </summary>
    public class UrlAzureLinkCreator :  IUrlLinkCreator
    {
        public string CreateUploadUrl(string storageConnectionUrl, string fileName)
        {
            var newUrl = storageConnectionUrl
                .Replace(Definitions.UrlAdditionalMacro, Definitions.BlobActionUriParameter)
                .Replace(Definitions.MacroMethodParameter, fileName);

            return newUrl;
        }

        /// <summary>
        /// Produces the same URL as upload; the HTTP method chosen by the caller decides the
        /// action.
        /// </summary>
        public string CreateDownloadUrl(string storageConnectionUrl, string fileName)
        {
            var newUrl = storageConnectionUrl
                .Replace(Definitions.UrlAdditionalMacro, Definitions.BlobActionUriParameter)
                .Replace(Definitions.MacroMethodParameter, fileName);

            return newUrl;
        }

        public string CreateDeleteUrl(string storageConnectionUrl, string fileName)
        {
            var newUrl = storageConnectionUrl
                .Replace(Definitions.UrlAdditionalMacro, Definitions.BlobActionUriParameter)
                .Replace(Definitions.MacroMethodParameter, fileName);

            return newUrl;
        }

        public string CreateListUrl(string storageConnectionUrl, string prefix)
        {
            // The prefix is inserted unescaped into the query string.
            var newUrl = storageConnectionUrl
                .Replace(Definitions.UrlAdditionalMacro, string.Format(Definitions.ListOfBlobsUriParameterWithPrefix, prefix));
            return newUrl;
        }
    }
}

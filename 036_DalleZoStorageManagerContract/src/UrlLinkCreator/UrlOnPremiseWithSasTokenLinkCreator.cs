/*
 * Fills an on-premise connection URL template by replacing three macros in turn. %MethodName%
 * becomes a service path, %MethodParameter% becomes a file name or prefix, and %baseUrl% becomes
 * the base URL given at construction. Upload, download and delete all use the FileWithToken path
 * and so yield identical URLs, while listing uses FilesMetadataWithToken.
 */
using System;

namespace DalleZo.StorageManager.Contract.UrlLinkCreator
{
    public class UrlOnPremiseWithSasTokenLinkCreator : IUrlLinkCreator
    {
        readonly String _baseUrl;

        public UrlOnPremiseWithSasTokenLinkCreator(String baseUrl)
        {
            _baseUrl = baseUrl;
        }

        public string CreateUploadUrl(string storageConnectionUrl, string fileName)
        {
            // Example: template "%baseUrl%%MethodName%%MethodParameter%&t=1" with base "srv" and
            // fileName "a.txt" gives "srv/FileWithToken?fileName=a.txt&t=1". The base URL is
            // substituted last, so any macro text inside it stays literal.
            return storageConnectionUrl
                .Replace(Definitions.MacroMethodName, Definitions.FileUriWithToken)
                .Replace(Definitions.MacroMethodParameter, fileName)
                .Replace(Definitions.BaseUrlParameter, _baseUrl);
        }

        public string CreateDownloadUrl(string storageConnectionUrl, string fileName)
        {
            return storageConnectionUrl
                .Replace(Definitions.MacroMethodName, Definitions.FileUriWithToken)
                .Replace(Definitions.MacroMethodParameter, fileName)
                .Replace(Definitions.BaseUrlParameter, _baseUrl);
        }

        public string CreateDeleteUrl(string storageConnectionUrl, string fileName)
        {
            return storageConnectionUrl
                .Replace(Definitions.MacroMethodName, Definitions.FileUriWithToken)
                .Replace(Definitions.MacroMethodParameter, fileName)
                .Replace(Definitions.BaseUrlParameter, _baseUrl);
        }

        /// <summary>
        /// The same three steps apply with the metadata path, so prefix "in/" yields
        /// "srv/FilesMetadataWithToken?prefix=in/" followed by the template's remaining text.
        /// </summary>
        public string CreateListUrl(string storageConnectionUrl, string prefix)
        {
            return storageConnectionUrl
                .Replace(Definitions.MacroMethodName, Definitions.FilesMetadataWithToken)
                .Replace(Definitions.MacroMethodParameter, prefix)
                .Replace(Definitions.BaseUrlParameter, _baseUrl);
        }
    }
}

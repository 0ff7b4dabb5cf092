/*
 * Performs blob download, upload, delete and listing over HTTP against the endpoint described by a
 * StorageConnectionResult. Each URL is built by a URL link creator chosen by storage type and base
 * URL. Every operation creates and disposes its own network client, and for Azure storage it uses
 * default-constructed communication parameters instead of the caller's certificate and credential.
 * Failures other than cancellation are wrapped in NetworkCommunicationException together with the
 * HTTP status code when a response was received, which BlobDir checks for 403. Uploads add the
 * connection's upload headers and set the content type from the file extension; Azure listings are
 * parsed from XML, and other listings are deserialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.StorageManager.Contract;
using DalleZo.StorageManager.Contract.UrlLinkCreator;

namespace DalleZo.BlobSynchronization.Core
{
    public class BlobStorageService : IBlobStorageService
    {
        private readonly INetworkClientFactory _networkClientFactory;
        private readonly IUrlLinkCreatorFactory _urlLinkCreatorFactory;

        public BlobStorageService(INetworkClientFactory networkClientFactory)
        {
            _networkClientFactory = networkClientFactory;
            _urlLinkCreatorFactory = new UrlLinkCreatorFactory();
        }

        public async Task DownloadBlobAsync(IFile file, string baseUrl, StorageConnectionResult storageServiceConnectionData,
            NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken)
        {
            // For Azure the caller's certificate and server credential are not passed to the
            // client factory; a fresh default params object is used. Other storage types get the
            // caller's params unchanged.
            var sharedNetworkCommunicationParams = storageServiceConnectionData.Type == StorageType.Azure
                ? new NetworkCommunicationParams()
                : networkCommunicationParams;

            using (INetworkClient networkClient =
                _networkClientFactory.Create(sharedNetworkCommunicationParams.Certificate,
                    sharedNetworkCommunicationParams.ServerCredential))
            {
                // This stays null when the failure happens before any response, such as a
                // connection error. It is set as soon as a response arrives, so a failing status
                // like 403 travels with the wrapped exception.
                int? statusCode = null;
                try
                {
                    var urlExecutor = _urlLinkCreatorFactory.Create(storageServiceConnectionData.Type, baseUrl);

                    using (
                        IHttpResponseMessage httpResponseMessage =
                            await networkClient.GetAsync(
                                urlExecutor.CreateDownloadUrl(storageServiceConnectionData.Url, Uri.EscapeDataString(file.Name)), cancellationToken).ConfigureAwait(false) )
                    {
                        statusCode = (int)httpResponseMessage.StatusCode;
                        using (IHttpResponseMessage responseMessage = httpResponseMessage.EnsureSuccessStatusCode())
                        {
                            using (Stream stream = await responseMessage.AsStreamForReadAsync().ConfigureAwait(false))
                            {
                                // The local file is opened for writing only after the status check
                                // passes, so a failed request does not open or write it.
                                using (Stream fileStream = await file.OpenStreamForWriteAsync(cancellationToken).ConfigureAwait(false))
                                {
                                    await stream.CopyToAsync(fileStream).ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    throw;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Everything else is wrapped, including failures from the URL creator or from
                    // the local file stream, with whatever status was recorded up to that point.
                    throw new NetworkCommunicationException(ex, statusCode);
                }
            }
        }

        /// <summary>
        /// Uploads under the file's own name. The overload below takes a caller-chosen name
        /// instead, and BlobDir uses that one.
        /// </summary>
        public async Task UploadBlobAsync(IFile file, string baseUrl,StorageConnectionResult storageServiceConnectionData,
             NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken)
        {
            await InternalUploadBlobAsync(file, file.Name, baseUrl, storageServiceConnectionData, networkCommunicationParams, cancellationToken);
        }

        public async Task UploadBlobAsync(IFile file, string fileName, string baseUrl, StorageConnectionResult storageServiceConnectionData,
            NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken)
        {
            await InternalUploadBlobAsync(file, fileName, baseUrl, storageServiceConnectionData, networkCommunicationParams, cancellationToken);
        }

        /// <summary>
        /// Uploads from a stream the caller supplies instead of a file. Its catches differ from the
        /// other methods: only TaskCanceledException passes through unwrapped, and any other
        /// OperationCanceledException is wrapped in NetworkCommunicationException.
        /// </summary>
        public async Task UploadBlobAsync(Stream stream, string fileName, string baseUrl, StorageConnectionResult storageServiceConnectionData,
            NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken)
        {
            var sharedNetworkCommunicationParams = storageServiceConnectionData.Type == StorageType.Azure
                ? new NetworkCommunicationParams()
                : networkCommunicationParams;

            using (INetworkClient networkClient = _networkClientFactory.Create(sharedNetworkCommunicationParams.Certificate,
                sharedNetworkCommunicationParams.ServerCredential) )
            {
                // The content type comes from the file name's extension, not from the stream's
                // contents.
                var networkClientStreamContent = new NetworkClientStreamContent(stream) { ContentType = GetContentType(fileName) };

                int? statusCode = null;
                try
                {
                    var urlExecutor = _urlLinkCreatorFactory.Create(storageServiceConnectionData.Type, baseUrl);

                    // The headers are added as default headers on this short-lived client, so they
                    // reach only this PUT. A null header list throws inside the try and is
                    // wrapped.
                    Add(networkClient, storageServiceConnectionData.UploadRequestHeaders);

                    using (
                        IHttpResponseMessage httpResponseMessage =
                            await networkClient
                                .PutAsync(urlExecutor.CreateUploadUrl(storageServiceConnectionData.Url, Uri.EscapeDataString(fileName)),
                                    networkClientStreamContent, cancellationToken)
                                .ConfigureAwait(false) )
                    {
                        statusCode = (int)httpResponseMessage.StatusCode;
                        // The response is checked only for success status; its body is ignored.
                        using (httpResponseMessage.EnsureSuccessStatusCode())
                        {
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new NetworkCommunicationException(ex, statusCode);
                }
            }
        }

        /// <summary>
        /// Sends a DELETE for the escaped file name. Its error handling and status reporting match
        /// the download method.
        /// </summary>
        public async Task DeleteBlobAsync(string fileName, string baseUrl, StorageConnectionResult storageServiceConnectionData,
            NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken)
        {
            var sharedNetworkCommunicationParams = storageServiceConnectionData.Type == StorageType.Azure
                ? new NetworkCommunicationParams()
                : networkCommunicationParams;

            using (INetworkClient networkClient =
                _networkClientFactory.Create(sharedNetworkCommunicationParams.Certificate,
                    sharedNetworkCommunicationParams.ServerCredential))
            {
                int? statusCode = null;
                try
                {
                    var urlExecutor = _urlLinkCreatorFactory.Create(storageServiceConnectionData.Type, baseUrl);

                    using (
                        IHttpResponseMessage httpResponseMessage =
                            await networkClient.DeleteAsync(urlExecutor.CreateDeleteUrl(storageServiceConnectionData.Url, Uri.EscapeDataString(fileName)), cancellationToken).ConfigureAwait(false) )
                    {
                        statusCode = (int)httpResponseMessage.StatusCode;
                        using (httpResponseMessage.EnsureSuccessStatusCode())
                        {
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    throw;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new NetworkCommunicationException(ex, statusCode);
                }
            }
        }

        /// <summary>
        /// Lists blobs whose names match the escaped prefix. On success the result is not null,
        /// because both parse paths return an object; any failure is thrown instead.
        /// </summary>
        public async Task<BlobMetadataResponse> GetBlobsMetadataAsync(string prefix, string baseUrl, StorageConnectionResult storageServiceConnectionData,
             NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken)
        {
            var sharedNetworkCommunicationParams = storageServiceConnectionData.Type == StorageType.Azure
                ? new NetworkCommunicationParams()
                : networkCommunicationParams;

            BlobMetadataResponse result = null;
            using (INetworkClient networkClient =
                _networkClientFactory.Create(sharedNetworkCommunicationParams.Certificate,
                    sharedNetworkCommunicationParams.ServerCredential))
            {
                int? statusCode = null;
                try
                {
                    var urlExecutor = _urlLinkCreatorFactory.Create(storageServiceConnectionData.Type, baseUrl);

                    using (
                        IHttpResponseMessage httpResponseMessage =
                            await networkClient.GetAsync(urlExecutor.CreateListUrl(storageServiceConnectionData.Url, Uri.EscapeDataString(prefix)), cancellationToken).ConfigureAwait(false) )
                    {
                        statusCode = (int)httpResponseMessage.StatusCode;
                        using (httpResponseMessage.EnsureSuccessStatusCode())
                        {
                            // Azure answers with an XML enumeration that is read as a string and
                            // parsed by hand. Other storage types return a body that
                            // NetworkDataSerializer deserializes straight from the stream.
                            if (storageServiceConnectionData.Type == StorageType.Azure)
                            {
                                var response = await httpResponseMessage.ReadAsStringAsync().ConfigureAwait(false);
                                result = GetMetadataResponseFromAzure(response);
                            }
                            else
                            {
                                using (Stream responseStream =
                                    await httpResponseMessage.AsStreamForReadAsync().ConfigureAwait(false))
                                {
                                    result = new NetworkDataSerializer().Deserialize<BlobMetadataResponse>(responseStream);
                                }
                            }
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    throw;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new NetworkCommunicationException(ex, statusCode);
                }
            }

            return result;
        }

        /// <summary>
        /// Shared by both file upload overloads. The file's read stream is opened outside the try,
        /// so a failure to open the file is not wrapped in NetworkCommunicationException; the
        /// client and the stream are both disposed after the request.
        /// </summary>
        private async Task InternalUploadBlobAsync(IFile file, string fileName, string baseUrl, StorageConnectionResult storageServiceConnectionData,
            NetworkCommunicationParams networkCommunicationParams, CancellationToken cancellationToken)
        {
            var sharedNetworkCommunicationParams = storageServiceConnectionData.Type == StorageType.Azure
                ? new NetworkCommunicationParams()
                : networkCommunicationParams;

            using (INetworkClient networkClient = _networkClientFactory.Create(sharedNetworkCommunicationParams.Certificate,
                sharedNetworkCommunicationParams.ServerCredential) )
            using (Stream stream = await file.OpenStreamForReadAsync(cancellationToken).ConfigureAwait(false))
            {
                var networkClientStreamContent = new NetworkClientStreamContent(stream) { ContentType = GetContentType(fileName) };

                int? statusCode = null;
                try
                {
                    var urlExecutor = _urlLinkCreatorFactory.Create(storageServiceConnectionData.Type, baseUrl);

                    Add(networkClient, storageServiceConnectionData.UploadRequestHeaders);

                    using (
                        IHttpResponseMessage httpResponseMessage =
                            await networkClient.PutAsync(urlExecutor.CreateUploadUrl(storageServiceConnectionData.Url, Uri.EscapeDataString(fileName)), networkClientStreamContent, cancellationToken).ConfigureAwait(false) )
                    {
                        statusCode = (int)httpResponseMessage.StatusCode;
                        using (httpResponseMessage.EnsureSuccessStatusCode())
                        {
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    throw;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new NetworkCommunicationException(ex, statusCode);
                }
            }
        }

        /// <summary>
        /// Adds each header in list order to the client's default headers. Duplicate names are
        /// passed on just as given.
        /// </summary>
        private static void Add(INetworkClient networkClient, List<RequestHeader> headers)
        {
            foreach (var header in headers)
            {
                networkClient.AddDefaultRequestHeader(header.Name, header.Value);
            }
        }

        /// <summary>
        /// Walks each Blob node under EnumerationResults/Blobs. The Name child sets the name, and
        /// Content-Length inside Properties sets the size. For example, a Blob with Name "a.jpg"
        /// and Content-Length "1024" yields Name "a.jpg" and Size 1024. A node without a Name is
        /// dropped, and one without Content-Length keeps the default size. A non-numeric length
        /// throws, and the caller's catch wraps that. With no blobs, Metadatas is an empty list
        /// rather than null.
        /// </summary>
        private BlobMetadataResponse GetMetadataResponseFromAzure(string response)
        {
            var responseResult = new BlobMetadataResponse();

            var result = new List<BlobMetadata>();
            IXmlDocumentFactory xmlDocumentFactory = new XmlDocumentFactory();

            var xmlDocument = xmlDocumentFactory.Create(response);

            var nodeList = xmlDocument.SelectNodes("/EnumerationResults/Blobs/Blob");
            foreach(IXmlNodeElement node in nodeList)
            {
                var blob = new BlobMetadata();
                foreach (IXmlNodeElement xmlNodeElement in node.ChildNodes)
                {
                    if (xmlNodeElement.Id == "Name")
                    {
                        blob.Name = xmlNodeElement.InnerText;
                    }

                    if (xmlNodeElement.Id == "Properties")
                    {
                        foreach (IXmlNodeElement property in xmlNodeElement.ChildNodes)
                        {
                            if (property.Id == "Content-Length")
                            {
                                blob.Size = Convert.ToInt64(property.InnerText);
                            }
                        }
                    }
                }

                if (blob.Name != null)
                {
                    result.Add(blob);
                }
            }

            responseResult.Metadatas = result;
            return responseResult;
        }

        /// <summary>
        /// Maps the lower-cased extension to a MIME type. "photo.JPEG" becomes ".jpeg" and maps to
        /// "image/jpeg". An unknown extension, or a name with no extension (which gives ""), falls
        /// back to "application/octet-stream".
        /// </summary>
        private string GetContentType(string fileName)
        {
            string returnedContentType;
            var extension = Path.GetExtension(fileName).ToLower();
            switch (extension)
            {
                case ".jpg":
                case ".pjp":
                case ".jpeg":
                case ".jfif":
                case ".pjpeg":
                    returnedContentType = "image/jpeg";
                    break;
                case ".csv":
                    returnedContentType = "application/vnd.ms-excel";
                    break;
                case ".doc":
                    returnedContentType = "application/msword";
                    break;
                case ".docx":
                    returnedContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                    break;
                case ".gif":
                    returnedContentType = "image/gif";
                    break;
                case ".json":
                    returnedContentType = "application/json";
                    break;
                case ".pdf":
                    returnedContentType = "application/pdf";
                    break;
                case ".png":
                    returnedContentType = "image/png";
                    break;
                case ".rtf":
                    returnedContentType = "application/msword";
                    break;
                case ".tif":
                case ".tiff":
                    returnedContentType = "image/tiff";
                    break;
                case ".htm":
                case ".html":
                    returnedContentType = "text/html";
                    break;
                case ".txt":
                    returnedContentType = "text/plain";
                    break;
                case ".xls":
                    returnedContentType = "application/vnd.ms-excel";
                    break;
                case ".xlsx":
                    returnedContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    break;
                case ".xml":
                    returnedContentType = "text/xml";
                    break;
                case ".zip":
                    returnedContentType = "application/x-zip-compressed";
                    break;
                case ".bmp":
                    returnedContentType = "image/bmp";
                    break;
                default:
                    returnedContentType = "application/octet-stream";
                    break;
            }
            return returnedContentType;
        }
    }
}

/*
 * Sends DIR requests to the Rallato service and reports each outcome as a return value instead of
 * throwing. Each call creates and disposes its own network client, blocks on the async call
 * through .Result, and turns any exception into the return value. UploadPhoto sends a multipart
 * body of request XML plus file, and Post serializes the other requests as text/xml and reads a
 * bool answer.
 */
using System;
using System.IO;
using DalleZo.AndroidServices.Core;
using DalleZo.AndroidServices.Core.Communication;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService.Communication
{
    /// <summary>
    /// Sends the queued DIR requests to the server. Each call returns its failure instead of
    /// throwing; the flag is the server's answer.
    /// </summary>
    internal class ConnectionWrapper
    {
        private readonly AndroidLogger _logger;

        /// <summary>
        /// Session and settings are kept as given; every request reads them when it runs.
        /// </summary>
        internal ConnectionWrapper(UserSessionId userSessionId, ConnectionInitSettings connectionInitSettings, AndroidLogger androidLogger)
        {
            UserSessionId = userSessionId;
            ConnectionInitSettings = connectionInitSettings;
            _logger = androidLogger;
        }

        internal UserSessionId UserSessionId { get; private set; }

        internal ConnectionInitSettings ConnectionInitSettings { get; private set; }

        /// <summary>
        /// Posts the request (as text) and the photo file as one multipart body.
        /// </summary>
        internal Exception UploadPhoto(UploadScenePhotoRequest uploadScenePhotoRequest, string filePath)
        {
            // Stays null on success, so a null return means the upload went through.
            Exception result = null;
            try
            {
                // The file is opened for the whole request; a missing file throws here and is
                // returned like any network failure.
                using (var client = CreateNetworkClient())
                using (var fileStream = File.OpenRead(filePath))
                {
                    // A fresh boundary per request; the "N" format gives 32 hex digits with no
                    // hyphens.
                    var content = new NetworkClientMultipartContent { Boundary = Guid.NewGuid().ToString("N") };
                    content.Add(new NetworkClientStringContent(uploadScenePhotoRequest.Serialize())
                    {
                        ContentDispositionType = Definitions.UploadScenePhotoPartDispositionType,
                        ContentDispositionName = Definitions.UploadScenePhotoPartNameData,
                        ContentType = Definitions.UploadScenePhotoPartContentTypeData + "; " + Definitions.UploadScenePhotoPartContentTypeDataCharset
                    });
                    content.Add(new NetworkClientStreamContent(fileStream)
                    {
                        ContentDispositionType = Definitions.UploadScenePhotoPartDispositionType,
                        ContentDispositionName = Definitions.UploadScenePhotoPartNameFile,
                        ContentType = Definitions.UploadScenePhotoPartContentTypeFile
                    });
                    // .Result blocks the calling thread, and a failure in the task arrives wrapped
                    // in an AggregateException, which is what the caller receives.
                    using (var responseMessage = client.PostAsync(CreateUrl(Definitions.UploadScenePhotoUri), content).Result)
                    {
                        // A non-success status throws and is returned through the catch below.
                        responseMessage.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (Exception e)
            {
                result = e;
            }

            return result;
        }

        /// <summary>
        /// UploadScene, SendMetaData, SubmitSession and SendMergedResult differ only in the request
        /// type and the URI passed to Post.
        /// </summary>
        internal Tuple<bool, Exception> UploadScene(SendSceneInfoRequest sendSceneInfoRequest)
        {
            return Post(sendSceneInfoRequest, Definitions.SendSceneInfoUri);
        }

        internal Tuple<bool, Exception> SendMetaData(SendMultipleScenesRequest sendMultipleScenesRequest)
        {
            return Post(sendMultipleScenesRequest, Definitions.SendMultipleScenesUri);
        }

        internal Tuple<bool, Exception> SubmitSession(SendSessionInfoRequest sendSessionInfoRequest)
        {
            return Post(sendSessionInfoRequest, Definitions.SendSessionInfoUri);
        }

        internal Tuple<bool, Exception> SendMergedResult(RirFrontendStitchData rirFrontendStitchData)
        {
            return Post(rirFrontendStitchData, Definitions.UploadStitchedDataUri);
        }

        /// <summary>
        /// Returns (server answer, null) on success and (false, exception) on any failure; (false,
        /// null) means the server replied false.
        /// </summary>
        private Tuple<bool, Exception> Post<TRequest>(TRequest requestData, string method)
        {
            bool response = false;
            Exception result = null;
            try
            {
                using (var client = CreateNetworkClient())
                using (var stream = new MemoryStream())
                {
                    var serializer = new NetworkDataSerializer();
                    serializer.Serialize(stream, requestData);
                    // Rewinds the stream after serializing so the post sends it from the start.
                    stream.Seek(0, SeekOrigin.Begin);
                    var postData = new NetworkClientStreamContent(stream) { ContentType = "text/xml" };
                    using (var responseMessage = client.PostAsync(CreateUrl(method), postData).Result)
                    {
                        responseMessage.EnsureSuccessStatusCode();
                        // The body holds one serialized bool; the log records the status code and
                        // this value.
                        response = serializer.Deserialize<bool>(responseMessage.AsStreamForReadAsync().Result);
                        _logger.LogNotice($"{method} status code = {responseMessage.StatusCode}, result = {response}");
                    }
                }
            }
            catch (Exception e)
            {
                result = e;
            }

            return new Tuple<bool, Exception>(response, result);
        }

        private INetworkClient CreateNetworkClient()
        {
            ClientCertificate clientCertificate = null;
            if (!string.IsNullOrEmpty(ConnectionInitSettings.CertificateAlias))
            {
                clientCertificate = new AndroidClientCertificateFactory(ConnectionInitSettings.Context)
                    .CreateAsync(ConnectionInitSettings.CertificateAlias).Result;
            }
            // clientCertificate stays null when no alias is set.
            return new AndroidNetworkClientFactory().Create(clientCertificate, ConnectionInitSettings.BasicHttpCredentials);
        }

        private string CreateUrl(string method)
        {
            // Only the base's trailing slash is trimmed; the method is inserted as given.
            return string.Format(RallatoConstants.RallatoServiceUrlPattern, ConnectionInitSettings.Url.TrimEnd('/'), method);
        }
    }
}

/*
 * Posts DIR request files and scene photos through Java's HttpURLConnection and turns each reply
 * into an upload status. Scene and session uploads read the whole request file into memory and
 * post it as XML through PostFileAsync. Photo uploads build a two-part multipart body in memory: a
 * UTF-8 data part, then the photo bytes. Both paths end in PostAsync, which runs the blocking
 * connection work on a pool thread. There, a 2xx code maps to Successful, any other code to
 * Failed, and a Java IOException to NetworkFailed with no code.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Dir.Contract;
using Ixritec.ApplicationLayer.Dir;
using Java.Net;

namespace Ixritec.ApplicationLayer.Android.Android.Dir
{
    /// <summary>
    /// Sends the DIR request files and photos over the platform's HTTP connection. A reply with an
    /// error status means the server took the request but failed it; no reply means the network
    /// failed.
    /// </summary>
    class AndroidDirUploaderManager : IPlatformDirUploadManager
    {
        /// <summary>
        /// Content type for the scene and session info bodies posted by PostFileAsync.
        /// </summary>
        private const string XmlContentType = "application/xml; charset=utf-8";

        public async Task<DirUploadStatus> UploadSceneAsync(IFile sceneRequestFile, SendSceneInfoRequest sceneInfoRequest, Uri sendSceneInfoUri, CancellationToken cancellationToken)
        {
            var result = await PostFileAsync(sceneRequestFile, sendSceneInfoUri, cancellationToken);
            // Only the status goes back for scenes; the session upload returns the HTTP code as
            // well.
            return result.Item1;
        }

        public Task<Tuple<DirUploadStatus, HttpStatusCode?>> UploadSessionAsync(IFile sessionRequestFile, Uri sendSessionInfoUri, CancellationToken cancellationToken)
        {
            return PostFileAsync(sessionRequestFile, sendSessionInfoUri, cancellationToken);
        }

        public async Task<DirUploadStatus> UploadScenePhotoAsync(IFile scenePhoto, Uri uploadScenePhotoUri, string photoData, Guid sceneId, CancellationToken cancellationToken)
        {
            // The "N" format gives 32 hex digits with no hyphens, so the boundary is "----"
            // followed by those 32 characters, and the same scene always gets the same boundary.
            var boundary = "----" + sceneId.ToString("N");

            using (var body = new MemoryStream())
            {
                // Headers of the first part end with CRLF CRLF. The multipart format needs that
                // blank line before the part content.
                WriteText(body, $"--{boundary}\r\nContent-Disposition: {Definitions.UploadScenePhotoPartDispositionType}; name=\"{Definitions.UploadScenePhotoPartNameData}\"\r\nContent-Type: {Definitions.UploadScenePhotoPartContentTypeData}; {Definitions.UploadScenePhotoPartContentTypeDataCharset}\r\n\r\n");
                WriteText(body, photoData);
                // The leading CRLF ends the data part before the next delimiter. The part's
                // filename is the photo file's own name.
                WriteText(body, $"\r\n--{boundary}\r\nContent-Disposition: {Definitions.UploadScenePhotoPartDispositionType}; name=\"{Definitions.UploadScenePhotoPartNameFile}\"; filename=\"{scenePhoto.Name}\"\r\nContent-Type: {Definitions.UploadScenePhotoPartContentTypeFile}\r\n\r\n");
                using (var photoStream = await scenePhoto.OpenStreamForReadAsync(cancellationToken))
                {
                    // The photo is buffered in memory together with the rest of the body, so the
                    // size of an upload is bounded by available memory.
                    await photoStream.CopyToAsync(body, cancellationToken);
                }
                // The trailing "--" after the boundary marks the end of the multipart body.
                WriteText(body, $"\r\n--{boundary}--\r\n");

                // The boundary in the content type must match the delimiters written above, or the
                // server cannot split the parts.
                var result = await PostAsync(uploadScenePhotoUri, "multipart/form-data; boundary=" + boundary, body.ToArray(), cancellationToken);
                return result.Item1;
            }
        }

        public Task<IFile> GetPhotoFileAsync(string uploadFilePath)
        {
            // Returns null when the path no longer exists. UploadRecordAsync treats a null file as
            // a failed photo.
            IFile result = File.Exists(uploadFilePath) ? new AndroidFile(uploadFilePath) : null;
            return Task.FromResult(result);
        }

        /// <summary>
        /// Every upload here completes before its call returns, so none is left unfinished.
        /// </summary>
        public Task ProcessUnfinishedUploadOperationsAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uploads run in the app's process while it lives; Android grants no extra time here.
        /// </summary>
        public Task RequestExtendedExecutionAsync()
        {
            return Task.CompletedTask;
        }

        private async Task<Tuple<DirUploadStatus, HttpStatusCode?>> PostFileAsync(IFile requestFile, Uri uri, CancellationToken cancellationToken)
        {
            // The body is read fully into a byte array because PostAsync needs its length before
            // writing.
            byte[] content;
            using (var stream = await requestFile.OpenStreamForReadAsync(cancellationToken))
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream, cancellationToken);
                content = memoryStream.ToArray();
            }

            return await PostAsync(uri, XmlContentType, content, cancellationToken);
        }

        private static Task<Tuple<DirUploadStatus, HttpStatusCode?>> PostAsync(Uri uri, string contentType, byte[] content, CancellationToken cancellationToken)
        {
            // HttpURLConnection calls block, so they run on a pool thread. If the token is
            // cancelled before the task starts, it is cancelled without running.
            return Task.Run(() =>
            {
                // Checks the token again once the task is actually running. After this point,
                // cancellation is not observed until the reply.
                cancellationToken.ThrowIfCancellationRequested();

                var connection = (HttpURLConnection)new URL(uri.AbsoluteUri).OpenConnection();
                try
                {
                    connection.RequestMethod = "POST";
                    connection.DoOutput = true;
                    connection.SetRequestProperty("Content-Type", contentType);
                    // Fixes Content-Length to the array size so the connection streams the body
                    // instead of buffering it.
                    connection.SetFixedLengthStreamingMode(content.Length);
                    using (var outputStream = connection.OutputStream)
                    {
                        outputStream.Write(content, 0, content.Length);
                    }

                    // Reading ResponseCode waits for the reply headers. Any integer code is cast,
                    // including codes the enum does not name.
                    var statusCode = (HttpStatusCode)(int)connection.ResponseCode;
                    // For example, 200 or 201 gives Successful, while 404 or 500 gives Failed with
                    // the code kept.
                    var status = (int)statusCode >= 200 && (int)statusCode <= 299
                        ? DirUploadStatus.Successful
                        : DirUploadStatus.Failed;

                    return Tuple.Create(status, (HttpStatusCode?)statusCode);
                }
                catch (Java.IO.IOException)
                {
                    // A failure to connect, write or read means no reply arrived, so no HTTP code
                    // is reported. Exceptions other than IOException are not caught here.
                    return Tuple.Create(DirUploadStatus.NetworkFailed, (HttpStatusCode?)null);
                }
                finally
                {
                    // Runs on every path, including failures, so the connection is always
                    // released.
                    connection.Disconnect();
                }
            }, cancellationToken);
        }

        private static void WriteText(Stream stream, string text)
        {
            // Text parts are written as UTF-8 bytes, the charset the XML content type also
            // declares.
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

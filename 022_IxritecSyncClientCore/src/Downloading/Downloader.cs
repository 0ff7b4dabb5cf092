/*
 * Downloads one sync package for a session from the server and stores it as an XML file in the
 * download package folder, returning its name. The HTTP body is streamed through a buffered stream
 * and the decompression stream into a .tmp file in the temp folder. That file is then fully parsed
 * as XML, and only after that is it copied into the package folder under the lock object and
 * renamed to its .xml name. The temp file is deleted in every case, so on failure nothing is
 * returned and the exception reaches the caller.
 */
using System.Threading;
using System.Xml;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.Sync.Client.Core.Downloading.UriCreating;
using Ixritec.Sync.Client.Core.HttpCommunication;
using Ixritec.Sync.Client.Core.Logging;
using Ixritec.Sync.DataCommon.Compression;
using System;
using System.IO;

namespace Ixritec.Sync.Client.Core.Downloading
{
    public class Downloader : IDownloader
    {
        /// <summary>
        /// Size in bytes of the chunk CopyStream moves per read, 10 KB.
        /// </summary>
        private const int BufferSize = 10240;
        /// <summary>
        /// Gives userId_syncMode_stamp followed by the extension, with {1} being the underscore
        /// used twice; for user u1 in Full mode this is u1_Full_&lt;yyyyMMddHHmmss&gt;.xml.
        /// DownloadPackageProcessor splits names on '_' to read the user and mode back.
        /// </summary>
        private const string DownloadFilePattern = "{0}{1}{2}{1}{3}{4}";

        private readonly ICompressionStream compressionStream;
        private readonly IBufferedStreamFactory bufferedStreamFactory;
        private readonly IDownloadUriCreator downloadUriCreator;
        private readonly IHttpCommunication httpCommunication;

        public Downloader(IBufferedStreamFactory bufferedStreamFactory, IDownloadUriCreator downloadUriCreator, IHttpCommunication httpCommunication,
            ICompressionStream compressionStream)
        {
            this.bufferedStreamFactory = bufferedStreamFactory;
            this.downloadUriCreator = downloadUriCreator;
            this.httpCommunication = httpCommunication;
            this.compressionStream = compressionStream;
        }

        /// <summary>
        /// Every async call here is waited with .Result or .Wait(), so the calling thread is held
        /// until the package is on disk or an exception is thrown. downloadFileName stays null
        /// until the final rename has succeeded.
        /// </summary>
        public string Download(SyncInfo syncInfo, Guid sessionId, IFolder downloadPackageFolder, IFolder tempFolder, IFolder logFolder, object packageFolderSyncKey)
        {
            string downloadFileName = null;

            ClientLogger.LogNotice("Downloading started.");
            ClientLogger.LogNotice("Downloading data started.");

            var downloadUri = this.downloadUriCreator.Create(syncInfo.ServerUri, sessionId);
            var fileName = CreateDownloadFileName(syncInfo);
            var fileNameWithTmpExtension = CreateDownloadFileNameWithTmpExtension(syncInfo);
            var requestData = new HttpRequestData(downloadUri, syncInfo.ServerCredential, syncInfo.Certificate);

            var downloadFile = tempFolder.CreateFileAsync(fileNameWithTmpExtension, true).Result;

            try
            {
                using (var httpClient = httpCommunication.CreateNetworkClient(requestData))
                {
                    // Streamed lets the body be streamed to disk instead of being
                    // buffered in memory first.
                    using (var httpResponseMessage = httpClient.GetAsync(requestData.Address, HttpCompletionOption.Streamed, syncInfo.CancellationTokenSource.Token).Result)
                    {
                        // A non-success status throws before any bytes are written, leaving an
                        // empty temp file that the finally block removes.
                        httpResponseMessage.EnsureSuccessStatusCode();

                        using (var compressedStream = this.bufferedStreamFactory.Create(httpResponseMessage.AsStreamForReadAsync().Result))
                        {
                            using (var decompressedStream = this.compressionStream.GetStreamToDeccompress(compressedStream))
                            {
                                using (var targetStream = downloadFile.OpenStreamForWriteAsync().Result)
                                {
                                    CopyStream(decompressedStream, targetStream, syncInfo.CancellationTokenSource.Token);
                                }
                            }
                        }
                    }
                }

                // Runs after the streams are disposed, so the written data is complete and the
                // file can be reopened for reading; a malformed package throws here and never
                // reaches the package folder.
                CheckIfIsDownloadPackageCorrupted(downloadFile, logFolder);

                // The copy lands under the .tmp name and only takes its .xml name through the
                // rename. DownloadPackageProcessor lists .xml files, so it does not pick up a
                // half-copied package. Both steps sit in one lock so other holders of this key do
                // not see the folder between them.
                lock (packageFolderSyncKey)
                {
                    downloadFile.CopyAsync(downloadPackageFolder, fileNameWithTmpExtension).Wait();
                    downloadPackageFolder.GetFileAsync(fileNameWithTmpExtension).Result.RenameAsync(fileName).Wait();
                }

                downloadFileName = fileName;
            }
            finally
            {
                // Removes the temp copy on success and on failure alike; on success the package
                // folder already holds its own copy.
                downloadFile.DeleteAsync().Wait();
            }

            ClientLogger.LogNotice("Downloading data finished. FileName:{0}", fileName);
            ClientLogger.LogNotice("Downloading finished. FileName:{0}", fileName);
            
            return downloadFileName;
        }

        private static string CreateDownloadFileName(SyncInfo syncInfo)
        {
            return string.Format(DownloadFilePattern, syncInfo.UserId, '_', syncInfo.SyncMode, DateTime.Now.ToString("yyyyMMddHHmmss"), ".xml");
        }

        private static string CreateDownloadFileNameWithTmpExtension(SyncInfo syncInfo)
        {
            return string.Format(DownloadFilePattern, syncInfo.UserId, '_', syncInfo.SyncMode, DateTime.Now.ToString("yyyyMMddHHmmss"), ".tmp");
        }

        /// <summary>
        /// Copies until Read returns 0. Cancellation is checked after each read and before the
        /// write, so a cancelled token raises OperationCanceledException with at most one more
        /// chunk read.
        /// </summary>
        private static void CopyStream(Stream input, Stream output, CancellationToken cancellationToken)
        {
            var buffer = new byte[BufferSize];
            int count;
            while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();

                output.Write(buffer, 0, count);
            }
        }

        /// <summary>
        /// Reads the whole file through XmlReader, so an XML error anywhere in it surfaces as an
        /// exception. CheckCharacters is off, so invalid XML characters alone are not treated as
        /// corruption. On any exception the file is copied to the log folder as
        /// CorruptedDownloadPackage_&lt;stamp&gt;.log and the exception is rethrown unchanged.
        /// </summary>
        private void CheckIfIsDownloadPackageCorrupted(IFile downloadFile, IFolder logFolder)
        {
            try
            {
                using (var fileReadStream = downloadFile.OpenStreamForReadAsync().Result)
                {
                    using (var xmlReader = XmlReader.Create(fileReadStream, new XmlReaderSettings {CheckCharacters = false }))
                    {
                        while (xmlReader.Read())
                        {
                            xmlReader.IsStartElement();
                        }
                    }
                }
            }
            catch (Exception)
            {
                downloadFile.CopyAsync(logFolder, $"CorruptedDownloadPackage_{DateTime.Now.ToString("yyyyMMddHHmmss")}.log").Wait();
                throw;
            }
        }
    }
}

/*
 * Streams a server response into a destination stream in chunks, reporting progress, and detects
 * short downloads. Download opens a reader, feeds its stream through the content copier and writes
 * each chunk. Cancel stops the copier and marks the result as cancelled.
 */
using System;
using System.IO;
using Ixritec.SalesFolderService.Client.Core.ContentCopying;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params;

namespace Ixritec.SalesFolderService.Client.Core.Downloading
{
    public class Downloader : IDownloader
    {
        readonly INetworkCommunication networkCommunication;
        readonly IContentCopier contentCopier;

        bool isCancelled;

        public Downloader(
            INetworkCommunication networkCommunication,
            IContentCopier contentCopier)
        {
            isCancelled = false;

            this.networkCommunication = networkCommunication;
            this.contentCopier = contentCopier;
        }

        /// <summary>
        /// Returns true when the download was cancelled and false when it ran to the end.
        /// </summary>
        public bool Download(NetworkParams networkParams, Stream destination, Action<long, long> invokeProgressOfDownload)
        {
            isCancelled = false;

            using (var networkReader = networkCommunication.GetReader(networkParams))
            {
                var contentLentgth = networkReader.ContentLenght;
                var streamForRead = networkReader.GetStreamForRead();
                var dataForCopy = contentCopier.Copy(buffer => Read(buffer, streamForRead), contentLentgth, invokeProgressOfDownload);

                foreach (var data in dataForCopy)
                {
                    destination.Write(data, 0, data.Length);
                }

                // The size check applies only to a completed, uncancelled copy with a length above
                // zero. It counts the whole destination length, including any bytes the
                // destination held before the call.
                if (IsDownloadUnsuccessful(!isCancelled, contentLentgth, destination))
                {
                    throw new NetworkErrorException($"Downloaded {destination.Length}/{contentLentgth}");
                }
            }

            return isCancelled;
        }

        public void Cancel()
        {
            contentCopier.Cancel();
            // The flag is set after the copier is stopped, and Download resets it at its start.
            isCancelled = true;
        }

        static int Read(byte[] buffer, Stream streamForRead)
        {
            return streamForRead.Read(buffer, 0, buffer.Length);
        }

        static bool IsDownloadUnsuccessful(bool contentIsCopied, long contentLength, Stream destination)
        {
            return contentLength > 0 && contentIsCopied && contentLength != destination.Length;
        }
    }
}

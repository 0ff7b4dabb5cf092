/*
 * Uploads a stream by wrapping a lazy chunk sequence from the content copier in a
 * ChunkedDataSource and handing it to a network writer. Cancel stops the copier and marks the
 * result, and the copier then ends the sequence early.
 */
using System;
using System.IO;
using Ixritec.SalesFolderService.Client.Core.ContentCopying;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.SalesFolderService.Client.Core.Uploading
{
    public class Uploader : IUploader
    {
        readonly INetworkCommunication networkCommunication;
        readonly IContentCopier contentCopier;

        bool isCancelled;

        public Uploader(
            INetworkCommunication networkCommunication,
            IContentCopier contentCopier)
        {
            isCancelled = false;

            this.networkCommunication = networkCommunication;
            this.contentCopier = contentCopier;
        }

        public bool Upload(NetworkParams networkParams, Stream source, Action<long, long> invokeProgressOfUpload)
        {
            isCancelled = false;

            // The source must report Length, which sizes both the copy buffer and the declared
            // data length.
            var networkWriter = networkCommunication.GetWriter(networkParams, source.Length);

            var sourceLength = source.Length;
            // Nothing is read from the source here. Reading and progress reports happen only when
            // the chunks are enumerated.
            var chunckedDataSource = new ChunkedDataSource(contentCopier.Copy(
                    buffer => Read(buffer, source),
                    sourceLength,
                    invokeProgressOfUpload),
                sourceLength);

            networkWriter.Write(chunckedDataSource);
            networkWriter.FinishWrite();

            // Returns true when Cancel was called. FinishWrite has already released the client
            // either way.
            return isCancelled;
        }

        public void Cancel()
        {
            contentCopier.Cancel();
            isCancelled = true;
        }

        int Read(byte[] buffer, Stream sourceStream)
        {
            return sourceStream.Read(buffer, 0, buffer.Length);
        }
    }
}

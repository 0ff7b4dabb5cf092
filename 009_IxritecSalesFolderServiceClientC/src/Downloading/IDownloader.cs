/*
 * Contract for downloading into a stream with (processed, total) progress callbacks and for
 * cancelling a running download.
 */
using System;
using System.IO;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params;

namespace Ixritec.SalesFolderService.Client.Core.Downloading
{
    public interface IDownloader
    {
        bool Download(NetworkParams networkParams, Stream destination, Action<long, long> invokeProgressOfDownload);
        void Cancel();
    }
}

/*
 * Read side of a network exchange: a disposable object exposing a stream and its content length.
 */
using System;
using System.IO;

namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Reading
{
    public interface INetworkReader : IDisposable
    {
        Stream GetStreamForRead();

        long ContentLenght { get; }
    }
}

/*
 * Contract for producing progress-reporting chunks from a read callback and for stopping that
 * production on request.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.SalesFolderService.Client.Core.ContentCopying
{
    public interface IContentCopier
    {
        IEnumerable<byte[]> Copy(Func<byte[], int> read, long sourceLength, Action<long, long> invokeProgressOfCopy);
        void Cancel();
    }
}

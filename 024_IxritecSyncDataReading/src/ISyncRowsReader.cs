/*
 * Contract for a disposable reader that returns sync rows one at a time.
 */
using System;

namespace Ixritec.Sync.DataReading
{
    public interface ISyncRowsReader: IDisposable
    {
        SyncRow ReadNext();
    }
}

/*
 * Event data holding when an upload package was created. Only this assembly can construct it.
 */
using System;

namespace Ixritec.Sync.Client.Core
{
    public class SyncUploadPackageEventArgs : EventArgs
    {
        internal SyncUploadPackageEventArgs(DateTime packageCreateDateTime)
        {
            PackageCreateDateTime = packageCreateDateTime;
        }

        public DateTime PackageCreateDateTime { get; private set; }
    }
}

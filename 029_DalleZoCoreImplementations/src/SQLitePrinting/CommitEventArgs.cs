using System;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Event data of a commit notification.
    /// </summary>
    public class CommitEventArgs : EventArgs
    {
    }
}

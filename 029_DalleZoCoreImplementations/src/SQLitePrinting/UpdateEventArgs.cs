using System;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Event data of a row update notification.
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
    }
}

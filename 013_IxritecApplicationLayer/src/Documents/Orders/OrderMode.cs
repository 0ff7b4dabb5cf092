using Ixritec.BusinessLayer.Configurations;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Fixes the screen mode and derives the quick-order flag once, at construction.
    /// </summary>
    internal class OrderMode
    {
        internal OrderMode(OrderScreenMode screenMode)
        {
            Mode = screenMode;
            // Both quick sales modes, including the one opened from the overview, and the quick
            // entry mode the order screen mode setting selects turn on quick ordering.
            IsQuickOrderModeEnabled =
                screenMode == OrderScreenMode.Quicksales
                || screenMode == OrderScreenMode.QuicksalesFromOverview
                || screenMode == OrderScreenMode.QuickEntry;
        }

        internal OrderScreenMode Mode { get; }

        internal bool IsQuickOrderModeEnabled { get; }
    }
}

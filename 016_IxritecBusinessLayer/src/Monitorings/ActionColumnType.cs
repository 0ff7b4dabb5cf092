namespace Ixritec.BusinessLayer.Monitorings
{
    public enum ActionColumnType
    {
        /// <summary>
        /// Starts at 30001, apart from MonitoringStaticColumnType values, which stop at 604.
        /// </summary>
        CheckProduct = 30001,
        ShoppingList = 30002,
        ShoppingListWithQuantity = 30003,
        CompleteMonitoring = 30004,
        CompleteMonitoringWithoutConfirmation = 30005
    }
}

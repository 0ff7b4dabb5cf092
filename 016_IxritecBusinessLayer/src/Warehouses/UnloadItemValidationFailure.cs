namespace Ixritec.BusinessLayer.Warehouses
{
    /// <summary>
    /// Причина отказа валидации позиции выгрузки.
    /// </summary>
    public enum UnloadItemValidationFailure
    {
        /// <summary>
        /// Введенное количество больше доступного.
        /// </summary>
        QuantityIsGreaterThanAvailableQuantity
    }
}

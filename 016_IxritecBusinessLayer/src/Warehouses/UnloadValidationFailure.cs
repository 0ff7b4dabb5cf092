namespace Ixritec.BusinessLayer.Warehouses
{
    /// <summary>
    /// Причина отказа валидации документа операции.
    /// </summary>
    public enum UnloadValidationFailure
    {
        /// <summary>
        /// Одна или несколько валидаций позиций операции не прошли.
        /// </summary>
        OneOrMoreUnloadItemValidationsFailed
    }
}

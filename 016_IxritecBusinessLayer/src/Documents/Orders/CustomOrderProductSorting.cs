namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Переопределенная сортировка.
    /// </summary>
    public class CustomOrderProductSorting
    {
        /// <summary>
        /// Only created inside the assembly; SortingStatement is internal so the SQL text is not
        /// exposed to callers.
        /// </summary>
        internal CustomOrderProductSorting(string extensionId, string text, string sortingStatement)
        {
            ExtensionId = extensionId;
            Text = text;
            SortingStatement = sortingStatement;
        }

        /// <summary>
        /// Идентификатор.
        /// </summary>
        public string ExtensionId { get; internal set; }
        /// <summary>
        /// Значение найденной переопределенной сортировки — наименование.
        /// </summary>
        public string Text { get; }
        /// <summary>
        /// Значение найденной переопределенной сортировки — sql условие.
        /// </summary>
        internal string SortingStatement { get; }
    }
}

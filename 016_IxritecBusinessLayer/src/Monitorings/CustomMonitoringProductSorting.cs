/*
 * Holds a custom sorting's extension id, display text and SQL statement. The statement stays
 * internal, so outside callers see only the id and the text.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public class CustomMonitoringProductSorting
    {
        internal CustomMonitoringProductSorting(string extensionId, string text, string sortingStatement)
        {
            ExtensionId = extensionId;
            Text = text;
            SortingStatement = sortingStatement;
        }
        public string ExtensionId { get; internal set; }
        public string Text { get; }
        internal string SortingStatement { get; }
    }
}

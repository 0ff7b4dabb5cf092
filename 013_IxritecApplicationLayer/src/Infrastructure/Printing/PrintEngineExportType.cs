namespace Ixritec.ApplicationLayer.Infrastructure.Printing
{
    /// <summary>
    /// The enum is used as a parameter when converting xml document into HTML type up or jpeg type
    /// </summary>
    public enum PrintEngineExportType
    {
        /// <summary>
        /// Jpeg is 0 and therefore the default export type.
        /// </summary>
        Jpeg,
        Pdf,
        Html
    }
}

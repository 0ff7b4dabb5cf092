namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// The result of one header field of the header sheet.
    /// </summary>
    public abstract class ExcelImportHeaderResult
    {
        public abstract bool IsValid { get; }
    }
}

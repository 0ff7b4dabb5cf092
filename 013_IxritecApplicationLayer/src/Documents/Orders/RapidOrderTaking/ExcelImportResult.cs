namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// The outcome of reading an import workbook: either a valid result with the rows and header
    /// fields read, or an invalid result when the workbook could not be used at all.
    /// </summary>
    public abstract class ExcelImportResult
    {
    }
}

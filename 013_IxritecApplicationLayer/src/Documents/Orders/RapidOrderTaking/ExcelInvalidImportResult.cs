namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// The workbook could not be opened, or neither sheet gave a single result.
    /// </summary>
    public class ExcelInvalidImportResult : ExcelImportResult
    {
    }
}

namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// The result of one present row of the rows sheet.
    /// </summary>
    public abstract class ExcelImportRowResult
    {
        public abstract bool IsValid { get; }
    }
}

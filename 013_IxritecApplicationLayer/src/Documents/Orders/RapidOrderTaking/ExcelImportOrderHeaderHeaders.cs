namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// The column titles of row 1 of the header sheet, as they were read.
    /// </summary>
    public class ExcelImportOrderHeaderHeaders
    {
        public ExcelImportOrderHeaderHeaders(string headerField, string fieldValue)
        {
            HeaderField = headerField;
            FieldValue = fieldValue;
        }

        public string HeaderField { get; }

        public string FieldValue { get; }

        public bool AreAllSet()
        {
            return !string.IsNullOrWhiteSpace(HeaderField) && !string.IsNullOrWhiteSpace(FieldValue);
        }
    }
}

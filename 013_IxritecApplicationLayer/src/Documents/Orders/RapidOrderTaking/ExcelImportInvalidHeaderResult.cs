using Ixritec.ApplicationLayer.IO;

namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// A rejected header field: its title and value cells as they were read, and the reason.
    /// </summary>
    public class ExcelImportInvalidHeaderResult : ExcelImportHeaderResult
    {
        public ExcelImportInvalidHeaderResult(IExcelCellValue headerField, IExcelCellValue fieldValue, string errorMessage)
        {
            HeaderField = headerField;
            FieldValue = fieldValue;
            ErrorMessage = errorMessage;
        }

        public override bool IsValid => false;

        public IExcelCellValue HeaderField { get; }

        public IExcelCellValue FieldValue { get; }

        public string ErrorMessage { get; }
    }
}

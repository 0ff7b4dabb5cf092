using Ixritec.ApplicationLayer.IO;

namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// A rejected row: the cells as they were read, so they can be written back to the result
    /// workbook, and the reason.
    /// </summary>
    public class ExcelImportInvalidRowResult : ExcelImportRowResult
    {
        public ExcelImportInvalidRowResult(IExcelCellValue productIdentificator, IExcelCellValue quantity, IExcelCellValue unit, IExcelCellValue discount, string errorMessage)
        {
            ProductIdentificator = productIdentificator;
            Quantity = quantity;
            Unit = unit;
            Discount = discount;
            ErrorMessage = errorMessage;
        }

        public override bool IsValid => false;

        public IExcelCellValue ProductIdentificator { get; }

        public IExcelCellValue Quantity { get; }

        public IExcelCellValue Unit { get; }

        /// <summary>
        /// Null when the sheet has no discount column.
        /// </summary>
        public IExcelCellValue Discount { get; }

        public string ErrorMessage { get; }
    }
}

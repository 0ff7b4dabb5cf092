/*
 * Converts column widths and row heights between Excel's internal units and pixels, in both
 * directions.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface IExcelMetrics
    {
        double ConvertColumnWidthToPixels(double valueInExcelInternalUnits);
        double ConvertRowHeightToPixels(double valueInExcelInternalUnits);
        double ConvertColumnWidthToExcelInternalUnits(double pixels);
        double ConvertRowHeightToExcelInternalUnits(double pixels);
    }
}

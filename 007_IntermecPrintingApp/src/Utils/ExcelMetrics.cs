/*
 * Converts column widths and row heights between pixels and FlexCel's internal units. The column
 * factor comes from ColMult for the wrapped workbook, and the row factor is the fixed
 * FlxConsts.RowMult. Each pair of methods is inverse, so converting to units and back returns the
 * input.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using FlexCel.Core;
using FlexCel.XlsAdapter;

namespace IntermecPrintingApp.Utils
{
    public class ExcelMetrics : IExcelMetrics
    {
        private readonly XlsFile _file;

        public ExcelMetrics(XlsFile file)
        {
            _file = file;
        }

        public double ConvertColumnWidthToPixels(double valueInExcelInternalUnits)
        {
            return valueInExcelInternalUnits / FlexCel.Core.ExcelMetrics.ColMult(_file);
        }

        public double ConvertRowHeightToPixels(double valueInExcelInternalUnits)
        {
            return valueInExcelInternalUnits / FlxConsts.RowMult;
        }

        public double ConvertColumnWidthToExcelInternalUnits(double pixels)
        {
            return pixels * FlexCel.Core.ExcelMetrics.ColMult(_file);
        }

        public double ConvertRowHeightToExcelInternalUnits(double pixels)
        {
            return pixels * FlxConsts.RowMult;
        }
    }
}

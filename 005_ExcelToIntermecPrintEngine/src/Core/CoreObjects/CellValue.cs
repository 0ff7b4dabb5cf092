/*
 * Pairs a raw cell value, stored untyped as object, with its CellType tag; both are fixed once
 * constructed.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    public class CellValue
    {
        public CellValue(CellType type, object value)
        {
            Type = type;
            Value = value;
        }

        public CellType Type { get; private set; }

        public object Value { get; private set; }
    }
}

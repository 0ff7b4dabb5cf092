/*
 * The kinds of cell content: empty, text or number.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Enums
{
    public enum CellType
    {
        Empty,
        String,
        Number
    }
}

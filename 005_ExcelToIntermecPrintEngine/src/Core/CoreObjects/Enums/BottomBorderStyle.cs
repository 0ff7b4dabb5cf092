/*
 * The bottom border styles a cell can carry, including none.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Enums
{
    public enum BottomBorderStyle
    {
        None,
        Solid,
        Dashed,
        Double
    }
}

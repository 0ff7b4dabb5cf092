/*
 * The horizontal alignments a cell format can give its text.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Enums
{
    public enum HorizontalAlignment
    {
        Center,
        Right,
        Left
    }
}

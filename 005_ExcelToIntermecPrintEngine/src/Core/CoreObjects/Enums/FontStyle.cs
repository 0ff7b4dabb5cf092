/*
 * The font styles a cell font can use: default or bold.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Enums
{
    public enum FontStyle
    {
        Default,
        Bold
    }
}

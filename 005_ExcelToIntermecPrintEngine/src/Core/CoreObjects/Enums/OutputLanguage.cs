/*
 * The printer command languages output can target: Esc or Zpl.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Enums
{
    public enum OutputLanguage
    {
        Esc,
        Zpl
    }
}

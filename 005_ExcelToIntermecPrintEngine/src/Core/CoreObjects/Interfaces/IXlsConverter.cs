/*
 * An internal interface whose Parse call returns the converted output as bytes.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    interface IXlsConverter
    {
        byte[] Parse();
    }
}

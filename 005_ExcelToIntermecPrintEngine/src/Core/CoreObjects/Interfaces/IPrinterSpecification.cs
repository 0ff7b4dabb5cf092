/*
 * Physical printer parameters (print width in millimetres, DPI, dots per millimetre, characters
 * per dot line), plus pixel-to-millimetre conversion.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface IPrinterSpecification
    {
        int PrintWidthInMilimeters { get; }

        int Dpi { get; }
        int DotsPerMilimeter { get; }
        int CharsPerDotLine { get; }

        double ConvertPixelsToMilimeters(double pixels);
    }
}

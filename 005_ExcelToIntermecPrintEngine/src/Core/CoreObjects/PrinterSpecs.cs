/*
 * Physical printer data: print width, resolution and dots per millimetre, plus a conversion from
 * pixels to millimetres.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    public class PrinterSpecs : IPrinterSpecification
    {
        public PrinterSpecs(int printWidthInMilimeters, int dpi, int dotsPerMilimeter)
        {
            PrintWidthInMilimeters = printWidthInMilimeters;
            Dpi = dpi;
            DotsPerMilimeter = dotsPerMilimeter;
        }

        public int PrintWidthInMilimeters { get; }

        public int Dpi { get; }

        public int DotsPerMilimeter { get; }

        public int CharsPerDotLine
        {
            get
            {
                // this seems to be constant for all Intemec printers
                return 80;
            }
        }

        public double ConvertPixelsToMilimeters(double pixels)
        {
            // There are 25.4 mm per inch, so at 203 dpi, 406 pixels give 50.8 mm.
            return pixels * 25.4 / Dpi;
        }
    }
}

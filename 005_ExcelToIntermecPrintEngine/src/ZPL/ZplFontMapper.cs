/*
 * Converts a font's point size to a ZPL character height in dots, scaled by a factor the converter
 * sets before blocks render.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.ZPL
{
    public class ZplFontMapper : IFontMapper
    {
        private IPrinterSpecification _printerSpecs;
        private double _scaleFactor;

        public ZplFontMapper(IPrinterSpecification printerSpecification)
        {
            _printerSpecs = printerSpecification;
            _scaleFactor = 1.0;
        }

        /// <summary>
        /// Mamy point.pitch = 1/72 inch
        /// charSize = (point.pitch * dpi) * 0.6
        /// </summary>
        public int GetHeight(Font font)
        {
            // The cast happens before dividing by 72, so the division truncates. Example: size 10
            // at 200 dpi with factor 1 gives 1200 / 72 = 16.
            return (int)(font.Size * _printerSpecs.Dpi * _scaleFactor * 0.6) / 72;
        }

        public void SetScaleFactor(double factor)
        {
            _scaleFactor = factor;
        }
    }
}

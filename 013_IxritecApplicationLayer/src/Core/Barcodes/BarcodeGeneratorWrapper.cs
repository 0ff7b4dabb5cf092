/*
 * Turns text into barcode image bytes by handing it to the injected generator, either with the
 * caller's format or with one picked from the input's digits and length.
 */
namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    using System.Linq;
    using System.Threading.Tasks;
    using Ixritec.BarcodeGenerator;

    /// <summary>
    /// Barcode images through the platform's barcode generator. Without a format, product codes of
    /// 13 or 8 digits are drawn as EAN, anything else as Code 128.
    /// </summary>
    public class BarcodeGeneratorWrapper
    {
        private readonly IBarcodeGenerator _barcodeGenerator;

        internal BarcodeGeneratorWrapper(IBarcodeGenerator barcodeGenerator)
        {
            _barcodeGenerator = barcodeGenerator;
        }

        /// <summary>
        /// The format string goes to the generator unchanged, together with the size and margin.
        /// </summary>
        public Task<byte[]> GetBarcodeAsync(string input, string format, int width = 300, int height = 300, int margin = 30)
        {
            return _barcodeGenerator.GetBarcodeAsync(input, format, width, height, margin);
        }

        public Task<byte[]> GetBarcodeAsync(string input, int width = 300, int height = 300, int margin = 30)
        {
            string format = "CODE_128";
            // char.IsDigit also accepts other Unicode decimal digits. For example, "12345" is all
            // digits but only 5 long, so it stays CODE_128, and null or empty input also stays
            // CODE_128.
            if (!string.IsNullOrEmpty(input) && input.All(char.IsDigit))
            {
                if (input.Length == 13)
                {
                    format = "EAN_13";
                }
                else if (input.Length == 8)
                {
                    format = "EAN_8";
                }
            }
            return _barcodeGenerator.GetBarcodeAsync(input, format, width, height, margin);
        }
    }
}

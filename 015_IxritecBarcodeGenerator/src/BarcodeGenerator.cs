/*
 * Renders text as a barcode image and returns it as PNG bytes. A ZXing writer picked by format
 * name draws a SkiaSharp bitmap, which is encoded into memory synchronously and returned through
 * an already completed task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ZXing;
using ZXing.Common;
using ZXing.SkiaSharp;
using SkiaSharp;

namespace Ixritec.BarcodeGenerator
{
    public class BarcodeGenerator : IBarcodeGenerator
    {
        public BarcodeGenerator()
        {
        }

        public Task<byte[]> GetBarcodeAsync(string input, string format, int width = 300, int height = 300, int margin = 30)
        {
            byte[] barcodeBytes = null;

            // Name matching is case-sensitive; an unknown name throws at call time, not through
            // the returned task.
            if (Enum.TryParse(format, out BarcodeFormat barcodeFormat))
            {
                // Null or empty input skips rendering, so the task yields null.
                if (!string.IsNullOrEmpty(input))
                {
                    // PureBarcode omits the human-readable text under the symbol.
                    BarcodeWriter barcodeWriter = new BarcodeWriter
                    {
                        Format = barcodeFormat,
                        Options = new EncodingOptions
                        {
                            Width = width,
                            Height = height,
                            Margin = margin,
                            PureBarcode = true
                        }
                    };
                    using var bitmap = barcodeWriter.Write(input);
                    using var stream = new MemoryStream();
                    bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
                    barcodeBytes = stream.ToArray();
                }
            }
            else
            {
                throw new ArgumentException($"Barcode format {format} is unknown");
            }

            return Task.FromResult(barcodeBytes);
        }
    }
}

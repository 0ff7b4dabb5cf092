/*
 * Generates barcode PNGs with BarcodeGenerator and decodes them with ZXing to check that the text
 * round-trips. It also checks how an unknown format name and empty input are handled.
 */
using System;
using System.Threading.Tasks;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Ixritec.BarcodeGenerator.Tests
{
    public class BarcodeGeneratorTests
    {
        [Theory]
        [InlineData("CODE_128", "ORDER-000123")]
        [InlineData("QR_CODE", "https://example.invalid/o/123")]
        public async Task PngDecodesBackToItsText(string format, string text)
        {
            var png = await new BarcodeGenerator().GetBarcodeAsync(text, format, 400, 200, 10);

            // The first four bytes must be the PNG signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png[..4]);
            using var bitmap = SKBitmap.Decode(png);
            Assert.Equal(400, bitmap.Width);
            var pixels = new byte[bitmap.Width * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    // Only the red channel is kept as luminance, which is enough for a black and
                    // white image.
                    pixels[y * bitmap.Width + x] = bitmap.GetPixel(x, y).Red;
                }
            }
            var source = new PlanarYUVLuminanceSource(pixels, bitmap.Width, bitmap.Height, 0, 0, bitmap.Width, bitmap.Height, false);
            var result = new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(source)));
            Assert.Equal(text, result.Text);
            Assert.Equal(Enum.Parse<BarcodeFormat>(format), result.BarcodeFormat);
        }

        [Fact]
        public async Task UnknownFormatThrowsEvenForEmptyInput()
        {
            // Code128 does not match a BarcodeFormat name, and this is rejected even though empty
            // text with a valid format gives null.
            await Assert.ThrowsAsync<ArgumentException>(() => new BarcodeGenerator().GetBarcodeAsync(string.Empty, "Code128"));
        }

        [Fact]
        public async Task EmptyInputGivesNoImage()
        {
            // With a valid format, empty text returns null instead of an image.
            Assert.Null(await new BarcodeGenerator().GetBarcodeAsync(string.Empty, "QR_CODE"));
        }
    }
}

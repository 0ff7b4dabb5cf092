// Stand-in for ZXing.Net's SkiaSharp binding: a barcode writer whose output is an SKBitmap.
using SkiaSharp;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.SkiaSharp
{
    public class BarcodeWriter : BarcodeWriter<SKBitmap>
    {
        public BarcodeWriter()
        {
            Renderer = new SKBitmapRenderer();
        }
    }

    public class SKBitmapRenderer : IBarcodeRenderer<SKBitmap>
    {
        public SKBitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public SKBitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var bitmap = new SKBitmap(matrix.Width, matrix.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    // Always black on white; the ZXing.Net renderer takes its colors from its
                    // Foreground and Background properties.
                    bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                }
            }
            return bitmap;
        }
    }
}

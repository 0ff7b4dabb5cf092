// Stand-in for Android.Graphics: bitmaps decoded, drawn, scaled and encoded by the served SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
        }

        public byte A => (byte)((_argb >> 24) & 0xff);

        public byte R => (byte)((_argb >> 16) & 0xff);

        public byte G => (byte)((_argb >> 8) & 0xff);

        public byte B => (byte)(_argb & 0xff);

        public int ToArgb()
        {
            return _argb;
        }

        public static implicit operator int(Color color)
        {
            return color._argb;
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }
    }

    public class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

        public bool PostRotate(float degrees)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }

        public bool PostScale(float sx, float sy)
        {
            Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy));
            return true;
        }
    }

    public class Paint : Java.Lang.Object
    {
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap bitmap)
        {
            Native = bitmap;
        }

        internal SKBitmap Native { get; private set; }

        public int Width => Native.Width;

        public int Height => Native.Height;

        /// <summary>
        /// Always Argb8888 in this stub. Android reports the bitmap's own configuration.
        /// </summary>
        public Config GetConfig()
        {
            return Config.Argb8888;
        }

        public int GetPixel(int x, int y)
        {
            SKColor color = Native.GetPixel(x, y);
            return new Color(color.Red, color.Green, color.Blue, color.Alpha);
        }

        public void SetPixel(int x, int y, Color color)
        {
            Native.SetPixel(x, y, new SKColor(color.R, color.G, color.B, color.A));
        }

        /// <summary>
        /// The configuration and mutability arguments are ignored: the copy is always a writable
        /// 32-bit bitmap. Android honours both, gives an immutable copy when asked, and gives null
        /// for a conversion it cannot do.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable)
        {
            return new Bitmap(Native.Copy(SKColorType.Bgra8888));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (SKImage image = SKImage.FromBitmap(Native))
            using (SKData data = image.Encode(format.Format, quality))
            {
                if (data == null)
                {
                    return false;
                }

                data.SaveTo(stream);
                return true;
            }
        }

        public void Recycle()
        {
            Native.Dispose();
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var bitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            bitmap.Erase(SKColors.Transparent);
            return new Bitmap(bitmap);
        }

        public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter)
        {
            var result = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            source.Native.ScalePixels(result, filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest));
            return new Bitmap(result);
        }

        /// <summary>
        /// The part of the source, transformed by the matrix, in a bitmap just big enough for it.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix matrix, bool filter)
        {
            SKMatrix value = matrix == null ? SKMatrix.Identity : matrix.Value;
            SKRect bounds = value.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)System.Math.Round(bounds.Width), (int)System.Math.Round(bounds.Height), SKColorType.Bgra8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(result))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(ref value);
                canvas.DrawBitmap(source.Native, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height));
            }

            return new Bitmap(result);
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();

            private Config()
            {
            }
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);

            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; private set; }
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Null when the bytes are no image, as on Android.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            using (SKData skData = SKData.CreateCopy(new System.ReadOnlySpan<byte>(data, offset, length)))
            using (SKCodec codec = SKCodec.Create(skData))
            {
                return codec == null ? null : new Bitmap(SKBitmap.Decode(codec));
            }
        }

        public static Bitmap DecodeFile(string pathName)
        {
            using (SKCodec codec = SKCodec.Create(pathName))
            {
                return codec == null ? null : new Bitmap(SKBitmap.Decode(codec));
            }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly Bitmap _bitmap;

        public Canvas(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        /// <summary>
        /// The paint is ignored in this stub, so alpha, filtering and other paint settings have no
        /// effect. The source rectangle is drawn scaled into the destination, and a null source
        /// means the whole bitmap.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
        {
            using (var canvas = new SKCanvas(_bitmap.Native))
            {
                SKRect source = src == null ? new SKRect(0, 0, bitmap.Width, bitmap.Height) : new SKRect(src.Left, src.Top, src.Right, src.Bottom);
                canvas.DrawBitmap(bitmap.Native, source, new SKRect(dst.Left, dst.Top, dst.Right, dst.Bottom));
            }
        }
    }
}

/*
 * Wraps an Android Bitmap behind the engine's IBitmap interface and converts pixels between
 * Android colors and the engine's Color type. ScaleTo and Resize build new bitmaps and wrap them
 * in new instances that keep this Anchor. Each result is also written as compressed.png under
 * Printing/Temp in the app's external files directory, replacing the previous file. The byte-array
 * constructor leaves Anchor at its default.
 */
using Android.Graphics;
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using Java.IO;
using System.IO;
using Color = ExcelToIntermecPrintEngine.Core.CoreObjects.Color;

namespace IntermecPrintingApp.Flexcel
{
    public class FlexcelBitmap : IBitmap
    {
        const string TempFolder = "Temp";
        const string IntermecPrintingFolder = "Printing";
        const string CompressedFileName = "compressed.png";

        private Bitmap _bitmap;

        public FlexcelBitmap(byte[] bitmapData)
        {
            // Decoded bitmaps are immutable, and SetPixel on them throws. Copying with isMutable
            // true gives an ARGB_8888 bitmap that can be edited.
            _bitmap = BitmapFactory.DecodeByteArray(bitmapData, 0, bitmapData.Length).Copy(Bitmap.Config.Argb8888, true);
        }

        public FlexcelBitmap(Bitmap bitmap, ImageAnchor anchor)
        {
            // The given bitmap is stored as is, not copied, so SetPixel works only if it is
            // mutable.
            _bitmap = bitmap;
            this.Anchor = anchor;
        }

        public ImageAnchor Anchor { get; }
        public int Height => _bitmap.Height;
        public int Width => _bitmap.Width;

        public Color GetPixel(int x, int y)
        {
            var colorAndroid = _bitmap.GetPixel(x, y);
            // The int returned by GetPixel is packed ARGB, which the Android Color struct splits
            // into channels.
            var c = new global::Android.Graphics.Color(colorAndroid);

            return new Color(c.R, c.G, c.B, c.A);
        }

        public IBitmap ScaleTo(Size size)
        {
            // Passing filter false gives nearest-neighbour scaling, which keeps hard pixel edges.
            Bitmap bitmap = Bitmap.CreateScaledBitmap(_bitmap, (int)size.Width, (int)size.Height, false);
            this.Save(bitmap);

            return new FlexcelBitmap(bitmap, this.Anchor);
        }

        public IBitmap Resize(BitmapRect bitmapRect)
        {
            var resultBitmap = Bitmap.CreateBitmap((int)bitmapRect.BitmapWidth, (int)bitmapRect.BitmapHeight, _bitmap.GetConfig());
            // Destination rectangle inside the new canvas. For example, ImageX 10 with ImageWidth
            // 50 gives left 10 and right 60. The whole source is stretched into it, and pixels
            // outside it stay transparent.
            var newRectangle = new RectF((float)bitmapRect.ImageX, (float)bitmapRect.ImageY, (float)(bitmapRect.ImageX + bitmapRect.ImageWidth), (float)(bitmapRect.ImageY + bitmapRect.ImageHeight));
            var canvas = new Canvas(resultBitmap);
            canvas.DrawBitmap(_bitmap, null, newRectangle, null);

            this.Save(resultBitmap);

            return new FlexcelBitmap(resultBitmap, this.Anchor);
        }

        public void SetPixel(int x, int y, Color color)
        {
            // The incoming alpha is not passed on; the three-channel Android Color constructor
            // makes the pixel opaque.
            _bitmap.SetPixel(x, y, new global::Android.Graphics.Color(color.R, color.G, color.B));
        }

        private void Save(Bitmap bmp)
        {
            // FileMode.Create truncates an existing file, so only the latest saved bitmap is kept.
            var stream = System.IO.File.Open(new Java.IO.File(this.GetOrCreateParentFile(), CompressedFileName).AbsolutePath, FileMode.Create);
            // PNG is lossless, so the quality value 90 has no effect.
            bmp.Compress(Bitmap.CompressFormat.Png, 90, stream);
            stream.Flush();
            stream.Close();
        }

        private Java.IO.File GetOrCreateParentFile()
        {
            Java.IO.File basePath =  global::Android.App.Application.Context.GetExternalFilesDir(null);
            Java.IO.File printAppPath = CreateFolderIfNotExists(basePath, IntermecPrintingFolder);

            return CreateFolderIfNotExists(printAppPath, TempFolder);
        }

        private Java.IO.File CreateFolderIfNotExists(Java.IO.File sourceFolder, string subFolder)
        {
            Java.IO.File newFolder = new Java.IO.File(sourceFolder, subFolder);

            if (!newFolder.Exists())
            {
                // Mkdirs also creates missing parent folders.
                newFolder.Mkdirs();
            }

            return newFolder;
        }
    }
}

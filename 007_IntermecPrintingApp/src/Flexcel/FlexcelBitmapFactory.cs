/*
 * Creates engine bitmaps from encoded image bytes. It wraps the decoded Android bitmap directly
 * with the given anchor, without the mutable copy that FlexcelBitmap's byte-array constructor
 * makes.
 */
using Android.Graphics;
using Java.IO;
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace IntermecPrintingApp.Flexcel
{
    public class FlexcelBitmapFactory : IBitmapFactory
    {
        public IBitmap Create(byte[] source, ImageAnchor anchor)
        {
            return new FlexcelBitmap(BitmapFactory.DecodeByteArray(source, 0, source.Length), anchor);
        }
    }
}

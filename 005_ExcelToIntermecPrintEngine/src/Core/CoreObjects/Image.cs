/*
 * An embedded picture made of its raw bytes and the anchor that places it on the sheet. GetBitmap
 * passes both to the injected factory on each call. RowParser sets IsInRow once the picture is
 * attached to a row.
 */
using System.IO;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using Portable.Text;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    public class Image
    {
        private readonly IBitmapFactory _factory;

        public Image(byte[] data, ImageAnchor anchor, IBitmapFactory factory)
        {
            Data = data;
            Anchor = anchor;
            _factory = factory;
        }

        public byte[] Data { get;}

        public ImageAnchor Anchor { get; }

        public bool IsInRow { get; set; }

        public IBitmap GetBitmap()
        {
            return _factory.Create(Data, Anchor);
        }
    }
}

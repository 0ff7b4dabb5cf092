/*
 * Packs a bitmap into a ZPL ^GFA graphic field at given dot offsets. The constructor pads both
 * dimensions up to multiples of 8 and builds the bit data and its hex text straight away, so
 * ToZplString only formats stored values.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.ZPL
{
    public class ZplImage
    {
        private readonly IBitmap _image;
        private readonly int _xOffset;
        private readonly int _yOffset;
        private readonly int _adjustedWidth;
        private readonly int _adjustedHeight;
        private byte[] _rawBytes;
        private string _uncompressedDataString;

        public ZplImage(IBitmap image, int xOffsetInDots, int yOffsetInDots)
        {
            _image = image;
            // Example: a 10 × 5 bitmap pads to 16 × 8, giving 2 bytes per row and 16 bytes in all.
            // Padding pixels fall outside the image and stay unprinted.
            _adjustedWidth = ((int)System.Math.Ceiling(_image.Width / 8.0)) * 8;
            _adjustedHeight = ((int)System.Math.Ceiling(_image.Height / 8.0)) * 8;
            _xOffset = xOffsetInDots;
            _yOffset = yOffsetInDots;
            PrepareData();
        }

        public string ToZplString(bool compressed)
        {
            string dataString = string.Empty;

            dataString = _uncompressedDataString;

            // The byte count fills both size fields, and _adjustedWidth / 8 gives the bytes per
            // row, which holds because each padded row is a whole number of bytes. The hex text
            // has two uppercase characters per byte.
            return $"^FO{_xOffset},{_yOffset}^GFA,{_rawBytes.Length},{_rawBytes.Length},{_adjustedWidth / 8},{dataString}^FS";
        }

        private void PrepareData()
        {
            _rawBytes = GetByteDataFromImage();
            _uncompressedDataString = System.BitConverter.ToString(_rawBytes).Replace("-", "");
        }

        private byte[] GetByteDataFromImage()
        {
            // The array holds width*height/8 bytes, one bit per pixel; all of them are filled,
            // sent and counted.
            byte[] data = new byte[_adjustedHeight * _adjustedWidth / 8];
            int bitCounter = 0;
            int temp = 0;
            for (int y = 0; y < _adjustedHeight; y++)
            {
                for (int x = 0; x < _adjustedWidth; x++)
                {
                    temp = CheckIfPixelIsPrinted(x, y) | temp;
                    bitCounter++;
                    if (bitCounter % 8 == 0)
                    {
                        data[(bitCounter / 8) - 1] = (byte)temp;
                        temp = 0;
                    }

                    // Bits fill from the most significant end: the first pixel of each group of
                    // eight is shifted seven times before its byte is stored. The shift right
                    // after a store acts on zero.
                    temp = temp << 1;
                }
            }

            return data;
        }

        private int CheckIfPixelIsPrinted(int x, int y)
        {
            int pixelValue = 0;
            if (x < _image.Width && y < _image.Height)
            {
                // Any pixel that is not exactly white prints.
                pixelValue = !_image.GetPixel(x, y).Equals(Core.CoreObjects.Color.White) ? 1 : 0;
            }

            return pixelValue;
        }
    }
}

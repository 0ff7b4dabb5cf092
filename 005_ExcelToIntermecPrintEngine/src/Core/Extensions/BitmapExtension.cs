/*
 * Turns a bitmap into pure black and white by writing every pixel back through SetPixel, then
 * returns the same instance so calls can chain.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.Core.Extensions
{
    public static class BitmapExtension
    {
        public static IBitmap ToMonochrome(this IBitmap bitmap)
        {
            for (int i = 0; i < bitmap.Width; i++)
            {
                for (int j = 0; j < bitmap.Height; j++)
                {
                    var color = bitmap.GetPixel(i, j);

                    if (color.IsTransparent)
                    {
                        // Transparent pixels become white so they print as background.
                        bitmap.SetPixel(i, j, Color.White);
                    }
                    else
                    {
                        // A plain channel average below 200 goes black; for example, (210,190,180)
                        // averages 193 and prints black, so only very light colours stay white.
                        int grayscale = (color.R + color.B + color.G) / 3;
                        bitmap.SetPixel(i, j, grayscale < 200 ? Color.Black : Color.White);
                    }
                }
            }

            return bitmap;
        }
    }
}

namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    /// <summary>
    /// A new canvas of BitmapWidth by BitmapHeight with the image drawn at ImageX, ImageY, stretched
    /// to ImageWidth by ImageHeight.
    /// </summary>
    public class BitmapRect
    {
        public BitmapRect(double imageX, double imageY, double imageWidth, double imageHeight, double bitmapWidth, double bitmapHeight)
        {
            ImageX = imageX;
            ImageY = imageY;
            ImageWidth = imageWidth;
            ImageHeight = imageHeight;
            BitmapWidth = bitmapWidth;
            BitmapHeight = bitmapHeight;
        }

        public double ImageX { get; }

        public double ImageY { get; }

        public double ImageWidth { get; }

        public double ImageHeight { get; }

        public double BitmapWidth { get; }

        public double BitmapHeight { get; }
    }
}

/*
 * A pixel image with an anchor whose pixels can be read and written. Scaling to a size or resizing
 * to a rectangle returns an IBitmap.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface IBitmap
    {
        int Height { get; }
        int Width { get; }
        ImageAnchor Anchor { get; }

        Color GetPixel(int x, int y);

        IBitmap ScaleTo(Size size);

        IBitmap Resize(BitmapRect bitmapRect);

        void SetPixel(int x, int y, Color color);
    }
}

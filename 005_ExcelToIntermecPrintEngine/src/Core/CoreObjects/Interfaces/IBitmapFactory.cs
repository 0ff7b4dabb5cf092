/*
 * Builds an IBitmap from raw image bytes and an anchor.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface IBitmapFactory
    {
        IBitmap Create(byte[] source, ImageAnchor anchor);
    }
}

/*
 * Groups internal integer constants that give long-dimension sizes: one for thumbnails and minimum
 * values for background and foreground.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    internal class DigitalMerchandizingConstants
    {
        internal const int ThumbnailLongDimension = 250;
        internal const int DirBackgroundMinimalLongDimension = 3264;
        internal const int DirForegroundMinimalLongDimension = 3264;

    }
}

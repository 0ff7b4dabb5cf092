/*
 * Photo resizing choices; None, value 0, is the default.
 */
namespace Ixritec.ApplicationLayer.Core
{
    public enum StandardizedPhotoResizingType
    {
        None,
        HighDefinition,
        DirDimension,
        DirThumbnail
    }
}

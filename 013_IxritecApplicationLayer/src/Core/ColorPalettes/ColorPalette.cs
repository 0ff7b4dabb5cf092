/*
 * Nine named color palettes; Violet is value 0 and the default.
 */
namespace Ixritec.ApplicationLayer.Core.ColorPalettes
{
    public enum ColorPalette
    {
        Violet,
        Blue,
        Lime,
        Green,
        Yellow,
        Red,
        Orange,
        Magenta,
        Cyan
    }
}

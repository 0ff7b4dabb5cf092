// Stand-in for FlexCel.Pdf's font settings (the PDF stand-in writes standard fonts only).
namespace FlexCel.Pdf
{
    public enum TFontMapping
    {
        ReplaceAllFonts,
        ReplaceStandardFonts,
        DontReplaceFonts
    }

    public enum TFontEmbed
    {
        None,
        Embed
    }
}

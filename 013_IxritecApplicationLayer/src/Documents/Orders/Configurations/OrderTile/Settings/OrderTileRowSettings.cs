/*
 * Holds the display style of one order tile row: the font size, the bold, italic and condensed
 * flags, whether labels are shown, and the separator character. Every value is set once in the
 * constructor and can only be read afterwards, so a single instance can be shared by every row
 * built from the same definition.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Settings
{
    public class OrderTileRowSettings
    {
        public OrderTileRowSettings(OrderTileRowFontSize fontSize, bool isBoldStyle, bool isItalicStyle, bool isCondensedStyle, bool showLabel, char separatorCharacter)
        {
            FontSize = fontSize;
            IsBoldStyle = isBoldStyle;
            IsItalicStyle = isItalicStyle;
            IsCondensedStyle = isCondensedStyle;
            ShowLabel = showLabel;
            SeparatorCharacter = separatorCharacter;
        }

        public OrderTileRowFontSize FontSize { get; }

        public bool IsBoldStyle { get; }

        public bool IsItalicStyle { get; }

        public bool IsCondensedStyle { get; }

        public bool ShowLabel { get; }

        /// <summary>
        /// Put between the fields of the row.
        /// </summary>
        public char SeparatorCharacter { get; }
    }
}

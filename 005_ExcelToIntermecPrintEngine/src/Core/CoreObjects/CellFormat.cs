/*
 * Holds the display settings read for one spreadsheet cell: text wrapping, horizontal alignment,
 * bottom border style, font and the number-format string. Everything is set through the
 * constructor, and only Font can be replaced afterwards.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    public class CellFormat
    {
        public CellFormat(
            bool wrapText,
            HorizontalAlignment hAlignment,
            BottomBorderStyle borderStyle,
            Font font,
            string format)
        {
            WrapText = wrapText;
            HAlignment = hAlignment;
            Font = font;
            BorderStyle = borderStyle;
            Format = format;
        }

        public bool WrapText { get; private set; }

        public HorizontalAlignment HAlignment { get; private set; }

        public Font Font { get; set; }

        public BottomBorderStyle BorderStyle { get; private set; }

        public string Format { get; private set; }
    }
}

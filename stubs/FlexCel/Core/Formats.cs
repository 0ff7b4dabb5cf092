// Stand-in for FlexCel.Core's cell format, border, font and range types, as the callers read them.
namespace FlexCel.Core
{
    public enum THFlxAlignment
    {
        general,
        left,
        center,
        right,
        fill,
        justify,
        center_across_selection,
        distributed
    }

    public enum TFlxBorderStyle
    {
        None,
        Thin,
        Medium,
        Dashed,
        Dotted,
        Thick,
        Double,
        Hair,
        Medium_dashed,
        Dash_dot,
        Medium_dash_dot,
        Dash_dot_dot,
        Medium_dash_dot_dot,
        Slanted_dash_dot
    }

    [System.Flags]
    public enum TFlxFontStyles
    {
        None = 0,
        Bold = 1,
        Italic = 2,
        StrikeOut = 4
    }

    public class TFlxOneBorder
    {
        public TFlxBorderStyle Style;
    }

    public class TFlxBorders
    {
        public TFlxOneBorder Left = new TFlxOneBorder();
        public TFlxOneBorder Right = new TFlxOneBorder();
        public TFlxOneBorder Top = new TFlxOneBorder();
        public TFlxOneBorder Bottom = new TFlxOneBorder();
    }

    public class TFlxFont
    {
        public string Name;
        public int Size20;
        public TFlxFontStyles Style;
    }

    public class TFlxFormat
    {
        public TFlxFont Font = new TFlxFont();
        public TFlxBorders Borders = new TFlxBorders();
        public THFlxAlignment HAlignment;
        public bool WrapText;
        public string Format;
    }

    public class TXlsCellRange
    {
        public TXlsCellRange(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public int Top { get; }
        public int Left { get; }
        public int Bottom { get; }
        public int Right { get; }
        public int ColCount => Right - Left + 1;
        public int RowCount => Bottom - Top + 1;
    }

    public class TXlsMargins
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;
    }

    public class TPaperDimensions
    {
        public TPaperDimensions(float width, float height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Hundredths of an inch.</summary>
        public float Width { get; }
        public float Height { get; }
    }

    public class TCustomXmlPart
    {
        public string Xml;
    }

    public enum TFileFormats
    {
        Xls,
        Xlsx
    }

    public enum TXlsImgType
    {
        Unknown,
        Png,
        Jpeg,
        Bmp,
        Gif,
        Emf,
        Wmf,
        Tiff
    }

    public class TClientAnchor
    {
        /// <summary>Cells are 1-based; Dx is in 1/1024 of the column width, Dy in 1/255 of the row height.</summary>
        public int Col1, Dx1, Row1, Dy1, Col2, Dx2, Row2, Dy2;

        /// <summary>Works out the picture's height and width in pixels from the cells it spans.</summary>
        public void CalcImageCoords(ref double height, ref double width, ExcelFile workbook)
        {
            double w = 0;
            for (int c = Col1; c <= Col2; c++)
            {
                w += workbook.GetColWidth(c) / ExcelMetrics.ColMult(workbook);
            }
            w -= Dx1 / 1024.0 * workbook.GetColWidth(Col1) / ExcelMetrics.ColMult(workbook);
            w -= (1 - Dx2 / 1024.0) * workbook.GetColWidth(Col2) / ExcelMetrics.ColMult(workbook);
            double h = 0;
            for (int r = Row1; r <= Row2; r++)
            {
                h += workbook.GetRowHeight(r) / FlxConsts.RowMult;
            }
            h -= Dy1 / 255.0 * workbook.GetRowHeight(Row1) / FlxConsts.RowMult;
            h -= (1 - Dy2 / 255.0) * workbook.GetRowHeight(Row2) / FlxConsts.RowMult;
            width = w;
            height = h;
        }
    }

    public class TImageProperties
    {
        public TClientAnchor Anchor;
        public string ShapeName;
    }
}

/*
 * Adapts a FlexCel XlsFile to the print engine's IPrintingFile by turning FlexCel values, formats,
 * borders, images and margins into the engine's own types. The constructor adds vertical page
 * breaks when the workbook has none. The wrapped file therefore changes as soon as an adapter
 * exists, and every later read sees those breaks. Formula cells are classified by their cached
 * result. Reading a format also looks one row down, so a border drawn as the next row's top still
 * counts as this cell's bottom border.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using System.IO;
using Font = ExcelToIntermecPrintEngine.Core.CoreObjects.Font;
using Image = ExcelToIntermecPrintEngine.Core.CoreObjects.Image;

namespace IntermecPrintingApp.Flexcel;

public class FlexcelPrintingFile : ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces.IPrintingFile
{
    private readonly XlsFile _file;

    public FlexcelPrintingFile(XlsFile file)
    {
        _file = file;
        // This runs before any member reads the file, so HasVPageBreak reports the breaks added
        // here.
        SetUpPageBreaks();
    }

    public Margins DocumentMarginsInInches
    {
        get
        {
            var margins = _file.GetPrintMargins();
            return new Margins(margins.Left, margins.Top, margins.Right, margins.Bottom);
        }
    }

    public int RowCount => _file.RowCount;

    public int ColCount => _file.ColCount;

    public int ImageCount => _file.ImageCount;

    public MergedRange CellMergedBounds(int row, int col)
    {
        var bounds = _file.CellMergedBounds(row, col);
        return new MergedRange(bounds.Left, bounds.Right, bounds.ColCount);
    }

    public int GetColWidth(int col)
    {
        return _file.GetColWidth(col);
    }

    public int GetRowHeight(int row)
    {
        // Hidden rows report a height of 0, so callers can sum heights without checking
        // GetRowHidden separately.
        return _file.GetRowHidden(row) ? 0 : _file.GetRowHeight(row);
    }

    public bool GetRowHidden(int row)
    {
        return _file.GetRowHidden(row);
    }

    public bool HasVPageBreak(int col)
    {
        return _file.HasVPageBreak(col);
    }

    public CellValue GetCellValue(int row, int col)
    {
        CellValue cellValue;
        var o = _file.GetCellValue(row, col);
        var cellType =
            TExcelTypes
                .ObjectToCellType(o);

        // A formula is classified by its Result, not by the formula object. A formula whose result
        // is 3 becomes Number with value 3.
        if (cellType == TCellType.Formula)
        {
            var formula = (TFormula)o;
            var resultCellType =
                TExcelTypes.ObjectToCellType(formula.Result);

            cellValue = new(ParseCellType(resultCellType), formula.Result);
        }
        else
        {
            cellValue = new(ParseCellType(cellType), o);
        }

        return cellValue;
    }

    public CellFormat GetCellFormat(int row, int col)
    {
        var value = _file.GetCellValue(row, col);
        var cellType =
            TExcelTypes
                .ObjectToCellType(value is TFormula formula ? formula.Result : value);
        var formatIndex = _file.GetCellFormat(row, col);
        // The next row's format is read so that ParseBorderStyle can use its top border when this
        // cell has no bottom border.
        var rowBelowFormatIndex = _file.GetCellFormat(row + 1, col);

        TFlxFormat format = _file.GetFormat(formatIndex);
        TFlxFormat rowBelowFormat = _file.GetFormat(rowBelowFormatIndex);

        // Bold is chosen only when Style equals Bold exactly, so bold italic maps to Default.
        // Size20 is passed through unchanged.
        return new(
            format.WrapText,
            ParseAlignment(format.HAlignment, cellType),
            ParseBorderStyle(format, rowBelowFormat),
            new Font(
                format.Font.Name,
                format.Font.Size20,
                format.Font.Style == TFlxFontStyles.Bold
                    ? ExcelToIntermecPrintEngine.Core.CoreObjects.Enums.FontStyle.Bold
                    : ExcelToIntermecPrintEngine.Core.CoreObjects.Enums.FontStyle.Default),
            format.Format);
    }

    public Image GetImage(int index)
    {
        var imgType = TXlsImgType.Unknown;
        using (var ms = new MemoryStream())
        {
            var properties = _file.GetImageProperties(index);
            _file.GetImage(index, ref imgType, ms);
            var y = 0.0;
            var x = 0.0;
            // CalcImageCoords fills x and y from the anchor. They are passed on in the order y,
            // then x.
            properties.Anchor.CalcImageCoords(ref x, ref y, _file);
            // ToArray copies the bytes before the using block disposes the stream.
            return new(ms.ToArray(),
                new(y, x,
                    properties.Anchor.Col1,
                    properties.Anchor.Col2,
                    properties.Anchor.Row1,
                    properties.Anchor.Row2,
                    properties.Anchor.Dx1,
                    properties.Anchor.Dx2,
                    properties.Anchor.Dy1,
                    properties.Anchor.Dy2),
                new FlexcelBitmapFactory());
        }
    }

    /// <summary>
    /// Under general alignment, numbers go right and everything else goes left. Any alignment other
    /// than center, right or general becomes Left.
    /// </summary>
    private HorizontalAlignment ParseAlignment(THFlxAlignment alignment, TCellType cellType)
    {
        return alignment switch
        {
            THFlxAlignment.center => HorizontalAlignment.Center,
            THFlxAlignment.right => HorizontalAlignment.Right,
            THFlxAlignment.general => cellType == TCellType.Number ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            _ => HorizontalAlignment.Left
        };
    }

    private CellType ParseCellType(TCellType cellType)
    {
        // Formula, boolean, error and any other types fall through to Empty.
        CellType t = CellType.Empty;
        switch (cellType)
        {
            case TCellType.Text:
                t = CellType.String;
                break;
            case TCellType.Number:
                t = CellType.Number;
                break;
            case TCellType.Empty:
                t = CellType.Empty;
                break;
        }

        return t;
    }

    /// <summary>
    /// The cell's own bottom border wins. Only when it is None does the top border of the row below
    /// decide, using the same mapping.
    /// </summary>
    private BottomBorderStyle ParseBorderStyle(TFlxFormat format, TFlxFormat rowBelowFormat)
    {
        var borderStyle = BottomBorderStyle.None;
        if (format.Borders.Bottom.Style != TFlxBorderStyle.None)
        {
            if (format.Borders.Bottom.Style == TFlxBorderStyle.Dash_dot
                 || format.Borders.Bottom.Style == TFlxBorderStyle.Dash_dot
                 || format.Borders.Bottom.Style == TFlxBorderStyle.Dashed
                 || format.Borders.Bottom.Style == TFlxBorderStyle.Medium_dash_dot
                 || format.Borders.Bottom.Style == TFlxBorderStyle.Medium_dashed)
            {
                // Dashed and dash-dot styles become Dashed and Double stays Double; every other
                // style becomes Solid.
                borderStyle = BottomBorderStyle.Dashed;
            }
            else if (format.Borders.Bottom.Style == TFlxBorderStyle.Double)
            {
                borderStyle = BottomBorderStyle.Double;
            }
            else
            {
                borderStyle = BottomBorderStyle.Solid;
            }
        }
        else
        {
            if (rowBelowFormat.Borders.Top.Style != TFlxBorderStyle.None)
            {
                if (rowBelowFormat.Borders.Top.Style == TFlxBorderStyle.Dash_dot
                         || rowBelowFormat.Borders.Top.Style == TFlxBorderStyle.Dash_dot
                         || rowBelowFormat.Borders.Top.Style == TFlxBorderStyle.Dashed
                         || rowBelowFormat.Borders.Top.Style == TFlxBorderStyle.Medium_dash_dot
                         || rowBelowFormat.Borders.Top.Style == TFlxBorderStyle.Medium_dashed)
                {
                    borderStyle = BottomBorderStyle.Dashed;
                }
                else if (rowBelowFormat.Borders.Top.Style == TFlxBorderStyle.Double)
                {
                    borderStyle = BottomBorderStyle.Double;
                }
                else
                {
                    borderStyle = BottomBorderStyle.Solid;
                }
            }
        }

        return borderStyle;
    }


    /// <summary>
    /// Ensures the sheet has a vertical page break, first with FlexCel's automatic breaks and then
    /// by fitting columns into the paper width by hand.
    /// </summary>
    private void SetUpPageBreaks()
    {
        // Nothing happens when the workbook already has vertical breaks.
        if (_file.VPageBreakCount == 0)
        {
            // The manual width fit below runs only if the automatic breaks still produce none.
            _file.KeepColsTogether(1, 1, 1, true);
            _file.AutoPageBreaks();
            if (_file.VPageBreakCount == 0)
            {
                var columnsCount = _file.GetColCount(1);
                // Five percent of the paper width is left unused as a margin of safety.
                var availableWidth = _file.PrintPaperDimensions.Width * 0.95;
                // Each column width is divided by this factor before it is compared with the paper
                // width.
                var r = ExcelMetrics.ColMultDisplay(_file);
                var colNumber = 1;
                var totalColWidth = _file.GetColWidth(colNumber) / r;
                var nextColumnWidth = _file.GetColWidth(colNumber + 1);

                // Columns are added while the running total plus the next column stays under the
                // limit. With a limit of 100 and converted widths of 30 each, totals go 30, 60,
                // 90. Adding a fourth column would reach 120, so the loop stops at column 3.
                while (colNumber < columnsCount && totalColWidth + (nextColumnWidth / r) < availableWidth)
                {
                    totalColWidth += nextColumnWidth / r;
                    colNumber++;
                    nextColumnWidth = _file.GetColWidth(colNumber + 1);
                }

                // The break is placed at the last column that fit, so the first page holds columns
                // 1 through colNumber.
                if (totalColWidth + (nextColumnWidth / r) >= availableWidth)
                {
                    _file.InsertVPageBreak(colNumber);
                }
            }
        }
    }
}

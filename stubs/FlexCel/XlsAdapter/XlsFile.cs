// Stand-in for FlexCel's XlsFile: reads and writes .xls/.xlsx through NPOI. Rows, columns and sheets are 1-based.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FlexCel.Core;
using NPOI.HSSF.UserModel;
using NPOI.OpenXml4Net.OPC;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace FlexCel.XlsAdapter
{
    public class XlsFile : ExcelFile
    {
        private const string CustomXmlRelation = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml";
        private const int EmuPerPixel = 9525;
        private readonly List<TCustomXmlPart> _customXmlParts = new List<TCustomXmlPart>();
        private readonly bool _allowOverwritingFiles;
        private IWorkbook _workbook;

        public XlsFile() : this(false)
        {
        }

        public XlsFile(bool allowOverwritingFiles)
        {
            _allowOverwritingFiles = allowOverwritingFiles;
        }

        public XlsFile(string fileName) : this(false)
        {
            Open(fileName);
        }

        internal IWorkbook Workbook => _workbook;

        public string ActiveFileName { get; private set; }

        public int ActiveSheet { get; set; }

        public int SheetCount => _workbook.NumberOfSheets;

        public string SheetName
        {
            get => _workbook.GetSheetName(ActiveSheet - 1);
            set => _workbook.SetSheetName(ActiveSheet - 1, value);
        }

        private ISheet Sheet => _workbook.GetSheetAt(ActiveSheet - 1);

        #region Open and save

        public void Open(string fileName)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(fileName)))
            {
                Open(stream);
            }
            ActiveFileName = fileName;
        }

        public void Open(Stream stream)
        {
            try
            {
                _workbook = WorkbookFactory.Create(stream);
            }
            catch (Exception e) when (!(e is IOException))
            {
                throw new FlexCelException("Cannot open the file: " + e.Message, e);
            }
            ActiveSheet = _workbook.ActiveSheetIndex + 1;
            _customXmlParts.Clear();
            if (_workbook is XSSFWorkbook xssf)
            {
                foreach (PackageRelationship relation in xssf.GetPackagePart().GetRelationshipsByType(CustomXmlRelation))
                {
                    var part = xssf.Package.GetPart(PackagingUriHelper.CreatePartName(PackagingUriHelper.ResolvePartUri(relation.SourceUri, relation.TargetUri)));
                    using (var reader = new StreamReader(part.GetInputStream()))
                    {
                        _customXmlParts.Add(new TCustomXmlPart { Xml = reader.ReadToEnd() });
                    }
                }
            }
        }

        public void Save(string fileName)
        {
            if (File.Exists(fileName) && !_allowOverwritingFiles)
            {
                throw new FlexCelException("File " + fileName + " already exists.");
            }
            using (var stream = new MemoryStream())
            {
                Save(stream, _workbook is HSSFWorkbook ? TFileFormats.Xls : TFileFormats.Xlsx);
                File.WriteAllBytes(fileName, stream.ToArray());
            }
            ActiveFileName = fileName;
        }

        /// <summary>
        /// FlexCel writes a workbook as xls or xlsx whatever format it was opened in, but this stub
        /// throws unless the requested format matches the loaded workbook, so a file opened as xls
        /// can only be saved as xls and one opened as xlsx only as xlsx.
        /// </summary>
        public void Save(Stream stream, TFileFormats fileFormat)
        {
            if ((fileFormat == TFileFormats.Xls) != (_workbook is HSSFWorkbook))
            {
                throw new FlexCelException("Saving in another format than the file's own is not supported.");
            }
            if (_workbook is XSSFWorkbook xssf)
            {
                WriteCustomXmlParts(xssf);
            }
            using (var buffer = new MemoryStream())
            {
                _workbook.Write(buffer, true);
                buffer.Position = 0;
                buffer.CopyTo(stream);
            }
        }

        private void WriteCustomXmlParts(XSSFWorkbook xssf)
        {
            var workbookPart = xssf.GetPackagePart();
            var relations = new List<PackageRelationship>();
            foreach (PackageRelationship relation in workbookPart.GetRelationshipsByType(CustomXmlRelation))
            {
                relations.Add(relation);
            }
            foreach (var relation in relations)
            {
                xssf.Package.RemovePart(PackagingUriHelper.CreatePartName(PackagingUriHelper.ResolvePartUri(relation.SourceUri, relation.TargetUri)));
                workbookPart.RemoveRelationship(relation.Id);
            }
            for (int i = 0; i < _customXmlParts.Count; i++)
            {
                var name = PackagingUriHelper.CreatePartName("/customXml/item" + (i + 1) + ".xml");
                var part = xssf.Package.CreatePart(name, "application/xml");
                using (var writer = new StreamWriter(part.GetOutputStream()))
                {
                    writer.Write(_customXmlParts[i].Xml);
                }
                workbookPart.AddRelationship(name, TargetMode.Internal, CustomXmlRelation);
            }
        }

        #endregion

        #region Sheets

        public string GetSheetName(int sheetIndex)
        {
            return _workbook.GetSheetName(sheetIndex - 1);
        }

        public int GetSheetIndex(string sheetName)
        {
            return _workbook.GetSheetIndex(sheetName) + 1;
        }

        public void AddSheet()
        {
            _workbook.CreateSheet();
        }

        #endregion

        #region Cells

        public int RowCount => Sheet.PhysicalNumberOfRows == 0 ? 0 : Sheet.LastRowNum + 1;

        public int ColCount => GetColCount(ActiveSheet);

        public int GetColCount(int sheet)
        {
            var s = _workbook.GetSheetAt(sheet - 1);
            int count = 0;
            for (int r = 0; r <= s.LastRowNum; r++)
            {
                var row = s.GetRow(r);
                if (row != null && row.LastCellNum > count)
                {
                    count = row.LastCellNum;
                }
            }
            return count;
        }

        public object GetCellValue(int row, int col)
        {
            return ReadValue(Sheet.GetRow(row - 1)?.GetCell(col - 1));
        }

        public object GetCellValue(int sheet, int row, int col, ref int XF)
        {
            var cell = _workbook.GetSheetAt(sheet - 1).GetRow(row - 1)?.GetCell(col - 1);
            XF = cell?.CellStyle.Index ?? 0;
            return ReadValue(cell);
        }

        /// <summary>
        /// FlexCel returns a TRichString for text that mixes fonts, but this stub gives every text
        /// cell, and every cached text result of a formula, as a plain string, so those font runs
        /// are lost.
        /// </summary>
        private static object ReadValue(ICell cell)
        {
            if (cell == null)
            {
                return null;
            }
            if (cell.CellType == CellType.Formula)
            {
                return new TFormula("=" + cell.CellFormula, ReadTyped(cell, cell.CachedFormulaResultType));
            }
            return ReadTyped(cell, cell.CellType);
        }

        private static object ReadTyped(ICell cell, CellType type)
        {
            switch (type)
            {
                case CellType.Numeric:
                    return cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                case CellType.Error:
                    return ErrorValue(cell.ErrorCellValue);
            }
            return null;
        }

        private static TFlxFormulaErrorValue ErrorValue(byte code)
        {
            switch (code)
            {
                case 0x00: return TFlxFormulaErrorValue.ErrNull;
                case 0x07: return TFlxFormulaErrorValue.ErrDiv0;
                case 0x0F: return TFlxFormulaErrorValue.ErrValue;
                case 0x17: return TFlxFormulaErrorValue.ErrRef;
                case 0x1D: return TFlxFormulaErrorValue.ErrName;
                case 0x24: return TFlxFormulaErrorValue.ErrNum;
            }
            return TFlxFormulaErrorValue.ErrNA;
        }

        public void SetCellValue(int sheet, int row, int col, object value, int XF)
        {
            var s = _workbook.GetSheetAt(sheet - 1);
            var r = s.GetRow(row - 1) ?? s.CreateRow(row - 1);
            var cell = r.GetCell(col - 1) ?? r.CreateCell(col - 1);
            WriteValue(cell, value);
            if (XF >= 0)
            {
                cell.CellStyle = _workbook.GetCellStyleAt(XF);
            }
        }

        internal static void WriteValue(ICell cell, object value)
        {
            switch (value)
            {
                case null:
                    cell.SetBlank();
                    break;
                case string s:
                    cell.SetCellValue(s);
                    break;
                case bool b:
                    cell.SetCellValue(b);
                    break;
                case DateTime d:
                    cell.SetCellValue(d.ToOADate());
                    break;
                case TFormula f:
                    cell.SetCellFormula(f.Text.TrimStart('='));
                    break;
                case IConvertible c when value is double || value is float || value is decimal || value is int || value is long || value is short || value is byte:
                    cell.SetCellValue(c.ToDouble(System.Globalization.CultureInfo.InvariantCulture));
                    break;
                default:
                    cell.SetCellValue(value.ToString());
                    break;
            }
        }

        public TXlsCellRange CellMergedBounds(int row, int col)
        {
            foreach (var region in Sheet.MergedRegions)
            {
                if (region.IsInRange(row - 1, col - 1))
                {
                    return new TXlsCellRange(region.FirstRow + 1, region.FirstColumn + 1, region.LastRow + 1, region.LastColumn + 1);
                }
            }
            return new TXlsCellRange(row, col, row, col);
        }

        #endregion

        #region Formats

        public int GetCellFormat(int row, int col)
        {
            var r = Sheet.GetRow(row - 1);
            var cell = r?.GetCell(col - 1);
            if (cell != null)
            {
                return cell.CellStyle.Index;
            }
            if (r != null && r.IsFormatted)
            {
                return r.RowStyle.Index;
            }
            return Sheet.GetColumnStyle(col - 1)?.Index ?? 0;
        }

        /// <summary>
        /// FlexCel fills in every property of the format, but this stub copies only these: the font
        /// name, size and bold, italic and strike-out flags, the four border styles, wrapping,
        /// horizontal alignment and number format. Colors, fill, underline and vertical alignment
        /// keep the defaults of a new TFlxFormat.
        /// </summary>
        public TFlxFormat GetFormat(int XF)
        {
            var style = _workbook.GetCellStyleAt(XF);
            var font = style.GetFont(_workbook);
            var result = new TFlxFormat
            {
                WrapText = style.WrapText,
                HAlignment = (THFlxAlignment)(int)style.Alignment,
                Format = style.GetDataFormatString()
            };
            if (string.Equals(result.Format, "General", StringComparison.OrdinalIgnoreCase))
            {
                // The general format reads as an empty format string.
                result.Format = string.Empty;
            }
            result.Font.Name = font.FontName;
            result.Font.Size20 = (int)font.FontHeight;
            result.Font.Style = (font.IsBold ? TFlxFontStyles.Bold : 0) | (font.IsItalic ? TFlxFontStyles.Italic : 0) | (font.IsStrikeout ? TFlxFontStyles.StrikeOut : 0);
            result.Borders.Left.Style = (TFlxBorderStyle)(int)style.BorderLeft;
            result.Borders.Right.Style = (TFlxBorderStyle)(int)style.BorderRight;
            result.Borders.Top.Style = (TFlxBorderStyle)(int)style.BorderTop;
            result.Borders.Bottom.Style = (TFlxBorderStyle)(int)style.BorderBottom;
            return result;
        }

        #endregion

        #region Sizes

        public override int GetColWidth(int col)
        {
            return (int)Sheet.GetColumnWidth(col - 1);
        }

        public override int GetRowHeight(int row)
        {
            var r = Sheet.GetRow(row - 1);
            return r?.Height ?? Sheet.DefaultRowHeight;
        }

        public bool GetRowHidden(int row)
        {
            return Sheet.GetRow(row - 1)?.ZeroHeight ?? false;
        }

        #endregion

        #region Page setup

        public TXlsMargins GetPrintMargins()
        {
            return new TXlsMargins
            {
                Left = Sheet.GetMargin(MarginType.LeftMargin),
                Top = Sheet.GetMargin(MarginType.TopMargin),
                Right = Sheet.GetMargin(MarginType.RightMargin),
                Bottom = Sheet.GetMargin(MarginType.BottomMargin)
            };
        }

        /// <summary>
        /// FlexCel reports the real size of any paper the sheet names, but this stub knows only
        /// Letter. Any other size gets the A4 figures, so a Legal sheet reads as 826.8 by 1169.3 in
        /// portrait, or 1169.3 by 826.8 in landscape.
        /// </summary>
        public TPaperDimensions PrintPaperDimensions
        {
            get
            {
                // Letter (1) and A4 (9) are the usual sizes; anything else is taken as A4.
                bool letter = Sheet.PrintSetup.PaperSize == 1;
                bool landscape = Sheet.PrintSetup.Landscape;
                float w = letter ? 850f : 826.8f;
                float h = letter ? 1100f : 1169.3f;
                return landscape ? new TPaperDimensions(h, w) : new TPaperDimensions(w, h);
            }
        }

        public int VPageBreakCount => Sheet.ColumnBreaks.Length;

        public bool HasVPageBreak(int col)
        {
            return Sheet.IsColumnBroken(col - 1);
        }

        public void InsertVPageBreak(int col)
        {
            Sheet.SetColumnBreak(col - 1);
        }

        /// <summary>
        /// FlexCel records these columns so that AutoPageBreaks keeps them on one page, but this
        /// stub ignores every argument, so AutoPageBreaks may still put a break between them.
        /// </summary>
        public void KeepColsTogether(int col1, int col2, int level, bool replaceLowerLevels)
        {
            // Columns are never split inside themselves here, so keeping them together needs no record.
        }

        /// <summary>
        /// Breaks the columns into pages that fit the paper width less the side margins.
        /// </summary>
        public void AutoPageBreaks()
        {
            // This stub places only column breaks, to fit the paper width. FlexCel's
            // AutoPageBreaks also breaks rows to fit the page height, which never happens here.
            var margins = GetPrintMargins();
            double available = PrintPaperDimensions.Width - (margins.Left + margins.Right) * 100;
            double used = 0;
            int colCount = ColCount;
            for (int c = 1; c <= colCount; c++)
            {
                double width = GetColWidth(c) / ExcelMetrics.ColMultDisplay(this);
                if (used > 0 && used + width > available)
                {
                    InsertVPageBreak(c - 1);
                    used = 0;
                }
                used += width;
            }
        }

        #endregion

        #region Images

        private List<IPicture> Pictures()
        {
            var drawing = Sheet.DrawingPatriarch;
            if (drawing is XSSFDrawing xssf)
            {
                return xssf.GetShapes().OfType<IPicture>().ToList();
            }
            if (drawing is HSSFPatriarch hssf)
            {
                return hssf.Children.OfType<IPicture>().ToList();
            }
            return new List<IPicture>();
        }

        public int ImageCount => Pictures().Count;

        public void GetImage(int imageIndex, ref TXlsImgType imageType, Stream outStream)
        {
            var data = Pictures()[imageIndex - 1].PictureData;
            imageType = ImageType(data.PictureType);
            outStream.Write(data.Data, 0, data.Data.Length);
        }

        private static TXlsImgType ImageType(PictureType type)
        {
            switch (type)
            {
                case PictureType.PNG: return TXlsImgType.Png;
                case PictureType.JPEG: return TXlsImgType.Jpeg;
                case PictureType.DIB: return TXlsImgType.Bmp;
                case PictureType.EMF: return TXlsImgType.Emf;
                case PictureType.WMF: return TXlsImgType.Wmf;
            }
            return TXlsImgType.Unknown;
        }

        public TImageProperties GetImageProperties(int imageIndex)
        {
            var picture = Pictures()[imageIndex - 1];
            var anchor = picture.ClientAnchor;
            var result = new TClientAnchor
            {
                Col1 = anchor.Col1 + 1,
                Row1 = anchor.Row1 + 1,
                Col2 = anchor.Col2 + 1,
                Row2 = anchor.Row2 + 1,
                Dx1 = anchor.Dx1,
                Dy1 = anchor.Dy1,
                Dx2 = anchor.Dx2,
                Dy2 = anchor.Dy2
            };
            if (anchor is XSSFClientAnchor)
            {
                // xlsx offsets are in EMU; turn them into the 1/1024 column and 1/255 row fractions.
                result.Dx1 = ColFraction(anchor.Dx1, result.Col1);
                result.Dx2 = ColFraction(anchor.Dx2, result.Col2);
                result.Dy1 = RowFraction(anchor.Dy1, result.Row1);
                result.Dy2 = RowFraction(anchor.Dy2, result.Row2);
            }
            return new TImageProperties { Anchor = result, ShapeName = (picture as XSSFPicture)?.Name };
        }

        private int ColFraction(int emu, int col)
        {
            double pixels = GetColWidth(col) / ExcelMetrics.ColMult(this);
            return pixels <= 0 ? 0 : (int)Math.Min(1024, Math.Round(emu / (double)EmuPerPixel / pixels * 1024));
        }

        private int RowFraction(int emu, int row)
        {
            double pixels = GetRowHeight(row) / FlxConsts.RowMult;
            return pixels <= 0 ? 0 : (int)Math.Min(255, Math.Round(emu / (double)EmuPerPixel / pixels * 255));
        }

        /// <summary>
        /// Places a picture over the given 1-based cell range (used by the report when a tag gives image bytes).
        /// </summary>
        internal void AddImage(byte[] data, int row1, int col1, int row2, int col2)
        {
            var helper = _workbook.GetCreationHelper();
            var anchor = helper.CreateClientAnchor();
            anchor.Row1 = row1 - 1;
            anchor.Col1 = col1 - 1;
            anchor.Row2 = row2 - 1;
            anchor.Col2 = col2 - 1;
            bool xlsx = _workbook is XSSFWorkbook;
            anchor.Dx2 = xlsx ? (int)(GetColWidth(col2) / ExcelMetrics.ColMult(this) * EmuPerPixel) : 1023;
            anchor.Dy2 = xlsx ? (int)(GetRowHeight(row2) / FlxConsts.RowMult * EmuPerPixel) : 255;
            anchor.AnchorType = AnchorType.MoveAndResize;
            int index = _workbook.AddPicture(data, PictureType.PNG);
            (Sheet.DrawingPatriarch ?? Sheet.CreateDrawingPatriarch()).CreatePicture(anchor, index);
        }

        #endregion

        #region Custom XML parts

        public int CustomXmlPartCount => _customXmlParts.Count;

        public TCustomXmlPart GetCustomXmlPart(int index)
        {
            return _customXmlParts[index - 1];
        }

        public void AddCustomXmlPart(TCustomXmlPart part)
        {
            _customXmlParts.Add(part);
        }

        #endregion
    }
}

// Stand-in for FlexCel.Render.FlexCelPdfExport (a renderer): writes the active sheet's cell text, as displayed, into a plain PDF.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using FlexCel.Core;
using FlexCel.Pdf;
using FlexCel.XlsAdapter;
using NPOI.SS.UserModel;

namespace FlexCel.Render
{
    public class FlexCelPdfExport : IDisposable
    {
        private const double PageWidth = 595;
        private const double PageHeight = 842;
        private const double Margin = 36;
        private readonly XlsFile _xls;
        private readonly bool _allowOverwritingFiles;

        public FlexCelPdfExport(ExcelFile workbook, bool allowOverwritingFiles)
        {
            _xls = (XlsFile)workbook;
            _allowOverwritingFiles = allowOverwritingFiles;
        }

        /// <summary>
        /// FontMapping, FontEmbed and FallbackFonts are only stored and never read by Export, while
        /// FlexCel uses them to choose and embed fonts.
        /// </summary>
        public TFontMapping FontMapping { get; set; }

        public TFontEmbed FontEmbed { get; set; }

        public string FallbackFonts { get; set; }

        public void Export(string fileName)
        {
            if (File.Exists(fileName) && !_allowOverwritingFiles)
            {
                throw new FlexCelException("File " + fileName + " already exists.");
            }
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                Export(stream);
            }
        }

        public void Export(Stream outStream)
        {
            // Rows go onto fixed A4 pages with 36-point margins, as cell text only in Helvetica or
            // Helvetica-Bold. FlexCel instead follows the sheet's page setup and also draws
            // borders, fills, images and charts.
            var pages = new List<StringBuilder>();
            var sheet = _xls.Workbook.GetSheetAt(_xls.ActiveSheet - 1);
            var formatter = new DataFormatter(CultureInfo.CurrentCulture);
            double y = 0;
            StringBuilder page = null;
            for (int r = 1; r <= _xls.RowCount; r++)
            {
                if (_xls.GetRowHidden(r))
                {
                    continue;
                }
                double height = _xls.GetRowHeight(r) / 20.0;
                if (page == null || y - height < Margin)
                {
                    page = new StringBuilder();
                    pages.Add(page);
                    y = PageHeight - Margin;
                }
                y -= height;
                var row = sheet.GetRow(r - 1);
                double x = Margin;
                for (int c = 1; row != null && c <= row.LastCellNum; c++)
                {
                    var cell = row.GetCell(c - 1);
                    var text = cell == null ? string.Empty : cell.CellType == NPOI.SS.UserModel.CellType.Formula ? CachedText(cell, formatter) : formatter.FormatCellValue(cell);
                    // A cell that starts past the right margin is dropped, and Escape prints
                    // characters above 255 as '?'. FlexCel prints such columns on further pages
                    // and embeds fonts for other characters.
                    if (text.Length > 0 && x < PageWidth - Margin)
                    {
                        var font = cell.CellStyle.GetFont(_xls.Workbook);
                        double size = Math.Max(1, font.FontHeightInPoints);
                        page.AppendFormat(CultureInfo.InvariantCulture, "BT /{0} {1:0.##} Tf {2:0.##} {3:0.##} Td ({4}) Tj ET\n", font.IsBold ? "F2" : "F1", size, x, y + 2, Escape(text));
                    }
                    x += _xls.GetColWidth(c) / ExcelMetrics.ColMult(_xls) * 0.75;
                }
            }
            if (pages.Count == 0)
            {
                pages.Add(new StringBuilder());
            }
            Write(outStream, pages);
        }

        private static string CachedText(ICell cell, DataFormatter formatter)
        {
            switch (cell.CachedFormulaResultType)
            {
                case NPOI.SS.UserModel.CellType.Numeric:
                    return formatter.FormatRawCellContents(cell.NumericCellValue, cell.CellStyle.DataFormat, cell.CellStyle.GetDataFormatString());
                case NPOI.SS.UserModel.CellType.String:
                    return cell.StringCellValue;
                case NPOI.SS.UserModel.CellType.Boolean:
                    return cell.BooleanCellValue ? "TRUE" : "FALSE";
            }
            return string.Empty;
        }

        private static string Escape(string text)
        {
            var result = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '(' || c == ')')
                {
                    result.Append('\\');
                }
                result.Append(c < 32 ? ' ' : c > 255 ? '?' : c);
            }
            return result.ToString();
        }

        private static void Write(Stream outStream, List<StringBuilder> pages)
        {
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"
            };
            var kids = new StringBuilder();
            foreach (var page in pages)
            {
                var content = page.ToString();
                objects.Add("<< /Length " + Encoding.Latin1.GetByteCount(content) + " >>\nstream\n" + content + "endstream");
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {2} 0 R >>", PageWidth, PageHeight, objects.Count));
                kids.Append(objects.Count).Append(" 0 R ");
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>";
            using (var buffer = new MemoryStream())
            {
                var offsets = new List<long>();
                void Put(string s)
                {
                    var bytes = Encoding.Latin1.GetBytes(s);
                    buffer.Write(bytes, 0, bytes.Length);
                }
                Put("%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(buffer.Position);
                    Put((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = buffer.Position;
                Put("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (var offset in offsets)
                {
                    Put(offset.ToString("D10") + " 00000 n \n");
                }
                Put("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                buffer.Position = 0;
                buffer.CopyTo(outStream);
            }
        }

        public void Dispose()
        {
        }
    }
}

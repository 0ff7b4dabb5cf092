/*
 * Converts parsed spreadsheet rows into an ESC text stream for the printer. The constructor parses
 * every row once, and Parse wraps the per-row output between mode and character-set commands. For
 * each row, anchored images are compressed to graphics bytes, and each cell's text is cropped or
 * wrapped into chunks whose width is scaled from sheet units to printer characters. Shorter cells
 * are padded with blank chunks so all cells have the same count, and the chunks are printed line
 * by line and encoded with the configured code page.
 */
namespace ExcelToIntermecPrintEngine.Intermec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Core.CoreObjects;
    using Core.CoreObjects.Cells;
    using Core.CoreObjects.Enums;
    using Core.CoreObjects.Interfaces;
    using Core.Extensions;
    using Core.Parsers;
    using ImageProcessing;
    using Portable.Text;

    internal class XlsToEscConverter : IXlsConverter
    {
        /// <summary>
        /// This character is repeated across a cell's scaled width for solid and dashed bottom
        /// borders; the double separator is used for double borders.
        /// </summary>
        private const char BorderSeparator = '-';
        private const char DoubleBorderSeparator = '=';
        private readonly Config _config;
        private readonly IntermecBitmapCompressor _compressor;
        private readonly RowParser _rowParser;

        public XlsToEscConverter(IntermecConfig config)
        {
            _config = config;
            _compressor = new IntermecBitmapCompressor(config);
            _rowParser = new RowParser(_config);
            // Rows are parsed once here, and every Parse call reuses the same row and cell
            // objects.
            Rows = new List<Core.CoreObjects.Rows.Row>(_rowParser.ParseRows());
        }

        public IEnumerable<Core.CoreObjects.Rows.Row> Rows { get; private set; }

        public byte[] Parse()
        {
            var bytes = new List<byte>();
            // Before any row go easy mode, line printer mode and the configured character set;
            // easy mode is sent again after the last row.
            bytes.AddRange(Command.EasyMode.ToLinePrinterMode().ToCharacterSet(Convert.ToChar(_config.PrinterSettings.CharacterSet)).Bytes);
            foreach (var row in Rows)
            {
                bytes.AddRange(GetFormattedRowValue(row));
            }

            bytes.AddRange(Command.EasyMode.Bytes);
            return bytes.ToArray();
        }

        private byte[] GetFormattedRowValue(Core.CoreObjects.Rows.Row row)
        {
            var result = new List<byte>();
            // A row with no cells produces no bytes at all, not even a blank line.
            if (row.Cells.Any())
            {
                var fontHeight = GetFontHeightForEntireRow(row.Cells);
                // Each row opens with a clear and ESC H plus the font height as a character, so
                // one height applies to the entire row.
                var builder = new StringBuilder($"{Command.Clear}{Command.H}{Convert.ToChar(fontHeight)}");

                foreach (var cell in row.Cells)
                {
                    // Bitmaps holds pairs keyed by position. With no match, FirstOrDefault yields
                    // a default pair whose Value is null, so nothing is added. Image bytes go into
                    // result ahead of the row's text, which is added only after the loop.
                    var bitmap = row.Bitmaps.FirstOrDefault(x => x.Key.Equals(cell.Position));
                    if (bitmap.Value != null)
                    {
                        result.AddRange(_compressor.Compress(bitmap.Value, _rowParser.PageWidthInExcelUnits));
                    }

                    // Split or Crop fills cell.Chunks, which PrintRow then reads by index.
                    if (cell.WrapText)
                    {
                        Split(cell);
                    }
                    else
                    {
                        Crop(cell);
                    }
                }

                // ReSharper disable once PossibleNullReferenceException
                var maxChunks = row.Cells.Select(x => x.Chunks).Max(x => x.Count);
                // Example: one cell wrapped into 3 chunks and another cropped to 1 gives maxChunks
                // 3. The short cell gets 2 blank chunks, and then 3 lines are printed.
                if (maxChunks > 1)
                {
                    GenerateEmptyValues(maxChunks, row.Cells);
                    for (var i = 0; i < maxChunks; i++)
                    {
                        builder.AppendLine(PrintRow(i, row.Cells));
                    }
                }
                else
                {
                    builder.AppendLine(PrintRow(0, row.Cells));
                }

                // The whole row text, control codes included, is encoded with the configured code
                // page rather than ASCII.
                result.AddRange(Portable.Text.Encoding.GetEncoding(_config.PrinterSettings.EncodingCodepage).GetBytes(builder.ToString()));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Here row is a chunk index, not a sheet row. Every cell must have a chunk at that index,
        /// which GenerateEmptyValues ensures for multi-line rows.
        /// </summary>
        private string PrintRow(int row, List<Core.CoreObjects.Cells.Cell> cells)
        {
            string result = null;
            foreach (var cell in cells)
            {
                // Concatenates each cell's formatted chunk; the formatter also receives the merged
                // column count.
                result += _config.CellFormatter.FormatCellValue(cell.Chunks[row], cell.MergedColumnsCount);
            }

            return result;
        }

        private int GetFontHeightForEntireRow(List<Core.CoreObjects.Cells.Cell> cells)
        {
            var prefferedFontHeight = 1;
            // The first cell with a non-empty Value decides the height; if every cell is blank the
            // height stays 1.
            var firstNonBlankCell = cells.FirstOrDefault(x => !string.IsNullOrEmpty(x.Value));
            if (firstNonBlankCell != null)
            {
                prefferedFontHeight = _config.FontMapper.GetHeight(firstNonBlankCell.Format.Font);
            }

            return prefferedFontHeight;
        }

        private void GenerateEmptyValues(int maxChunks, List<Core.CoreObjects.Cells.Cell> cells)
        {
            foreach (var cell in cells.Where(x => x.Chunks.Count < maxChunks).ToList())
            {
                var diff = maxChunks - cell.Chunks.Count;
                // Padding chunks are spaces filled to the cell's scaled width, which keeps the
                // following columns aligned.
                var emptyString = Enumerable.Repeat(string.Empty.PadRight(ScaleWidth(cell.CellWidth), ' '), diff);
                cell.Chunks.AddRange(emptyString);
            }
        }

        private void Crop(Core.CoreObjects.Cells.Cell cell)
        {
            // Chunks are cleared first, so repeated Parse calls rebuild them instead of appending.
            cell.Chunks.Clear();
            var value = cell.GetFormattedValue(_config.Culture);
            value = AlignCellContent(cell.HAlignment, value, ScaleWidth(cell.CellWidth));
            // Longer values are cut to exactly the scaled width; for example, width 10 and a
            // 14-character value keep the first 10 characters.
            if (value.Length >= ScaleWidth(cell.CellWidth))
            {
                value = value.Substring(0, ScaleWidth(cell.CellWidth));
            }

            cell.Chunks.Add(value);
            // A border adds its line as an extra chunk, so a cropped cell with a border prints on
            // two lines.
            CreateBorder(cell);
        }

        private void Split(Core.CoreObjects.Cells.Cell cell)
        {
            cell.Chunks.Clear();
            // The formatted value is split into pieces of the scaled width, and each piece is
            // aligned separately.
            var valueChunks = cell.GetFormattedValue(_config.Culture).SplitToChunks(ScaleWidth(cell.CellWidth));
            foreach (var chunk in valueChunks.ToList())
            {
                cell.Chunks.Add(AlignCellContent(cell.HAlignment, chunk, ScaleWidth(cell.CellWidth)));
            }

            CreateBorder(cell);
        }

        private string AlignCellContent(HorizontalAlignment alignment, string value, int scaledCellWidth)
        {
            switch (alignment)
            {
                // Centre alignment keeps surrounding spaces. Right alignment trims trailing
                // spaces, and left or any other alignment trims leading spaces, before padding.
                case HorizontalAlignment.Center:
                    value = value.AlignCenter(scaledCellWidth);
                    break;

                case HorizontalAlignment.Right:
                    value = value.TrimEnd(' ');
                    value = value.AlignRight(scaledCellWidth);
                    break;

                case HorizontalAlignment.Left:
                    value = value.TrimStart(' ');
                    value = value.AlignLeft(scaledCellWidth);
                    break;

                default:
                    value = value.TrimStart(' ');
                    value = value.AlignLeft(scaledCellWidth);
                    break;
            }

            return value;
        }

        private void CreateBorder(Core.CoreObjects.Cells.Cell cell)
        {
            if (cell.Format.BorderStyle != BottomBorderStyle.None)
            {
                // Solid and Dashed share the '-' line and Double uses '='; any other style adds no
                // chunk.
                switch (cell.Format.BorderStyle)
                {
                    case BottomBorderStyle.Solid:
                    case BottomBorderStyle.Dashed:
                        cell.Chunks.Add(string.Join(string.Empty, Enumerable.Repeat(BorderSeparator, ScaleWidth(cell.CellWidth)).Select(x => x)));
                        break;

                    case BottomBorderStyle.Double:
                        cell.Chunks.Add(string.Join(string.Empty, Enumerable.Repeat(DoubleBorderSeparator, ScaleWidth(cell.CellWidth)).Select(x => x)));
                        break;
                }
            }
        }

        private int ScaleWidth(int cellwidth)
        {
            // A CharsPerDotLine of 0 in the printer settings falls back to the printer specs
            // value.
            var charsPerDotLine = _config.PrinterSettings.CharsPerDotLine != 0
                ? _config.PrinterSettings.CharsPerDotLine
                : _config.PrinterSpecs.CharsPerDotLine;

            // Converts the cell width with the sheet range 0..PageWidthInExcelUnits and the
            // printer range 0..characters per dot line.
            return Core.CoreObjects.Utils.LinearRangeConverter.ConvertRange(0, _rowParser.PageWidthInExcelUnits, 0, charsPerDotLine, cellwidth);
        }
    }
}

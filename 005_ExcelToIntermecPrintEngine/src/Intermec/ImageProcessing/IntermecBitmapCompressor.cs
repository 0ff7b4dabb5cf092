/*
 * Turns a sheet-anchored image into printer graphics bytes. Compress scales the bitmap using the
 * anchor's columns and rows and the sheet and printer metrics in the config. It then converts the
 * bitmap into one Line per pixel row in the public Lines list, encodes those lines with the
 * default line strategy, and wraps them in mode-switching commands. CreateLines clears Lines
 * first, so the list always holds the most recent image.
 */
namespace ExcelToIntermecPrintEngine.Intermec.ImageProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.CoreObjects;
    using Core.CoreObjects.ImageProcessing;
    using Core.CoreObjects.Interfaces;
    using Core.CoreObjects.Utils;
    using Core.Extensions;
    using Portable.Text;

    //https://www.barcodefaq.com/1d/intermec-gs/advanced-tips/image-download/
    //https://stackoverflow.com/questions/37692876/isnt-gotopos-implemented-in-intermec-sdk-for-java
    //https://stackoverflow.com/questions/41985416/drawing-full-bitmap-to-intermec-pd42-printer?rq=1

    public class IntermecBitmapCompressor
    {
        /// <summary>
        /// These values are used as per-cell divisors alongside the anchor's Dx2, Dy1 and Dy2
        /// offsets in ScaleToTargetSize.
        /// </summary>
        private const double ColDelta = 1024;
        private const double RowDelta = 255;
        private readonly ILinesParseStrategy _lineParser;
        private readonly Config _config;

        public List<Line> Lines { get; } = new List<Line>();

        public IntermecBitmapCompressor(Config config)
        {
            _lineParser = new ImageLinesDefaultParser();
            _config = config;
        }

        public byte[] Compress(IBitmap bitmap, int rowWidth)
        {
            CreateLines(ScaleToTargetSize(bitmap, rowWidth));
            var bytes = _lineParser.ParseLines(Lines).ToList();
            // The prefix is easy mode, line printer mode, then graphics mode, so the G lines that
            // follow are read as graphics.
            bytes.InsertRange(0, Command.EasyMode.ToLinePrinterMode().EnterGraphicsMode().Bytes);
            // The suffix leaves graphics mode, returns to easy mode, emits BACK with the number of
            // non-empty lines, then switches to line printer mode. The count matches the G lines
            // written, because the default strategy skips empty lines.
            bytes.AddRange(Command.Exit.ToEasyMode().Back(Lines.Count(x => !x.IsEmpty)).ToLinePrinterMode().Bytes);

            return bytes.ToArray();
        }

        public void CreateLines(IBitmap bitmap)
        {
            Lines.Clear();
            for (var y = 0; y < bitmap.Height; y++)
            {
                var bytes = new byte[bitmap.Width];
                for (var x = 0; x < bitmap.Width; x++)
                {
                    var c = bitmap.GetPixel(x, y);
                    // Each pixel becomes one byte: 0 when it equals Color.White and 255 for any
                    // other colour.
                    bytes[x] = Convert.ToByte(c.Equals(Color.White) ? 0 : 255);
                }

                Lines.Add(new Line(bytes.ToArray()));
            }
        }

        private IBitmap ScaleToTargetSize(IBitmap source, int rowWidth)
        {
            // Sums the sheet widths of all columns the anchor spans, inclusive at both ends; row
            // heights are summed the same way below.
            var actualCellWidth = GetColumnsWidth(_config, source.Anchor.StartCol, source.Anchor.EndCol);

            var actualRowHeight = GetRowsHeight(_config, source.Anchor.StartRow, source.Anchor.EndRow);

            // Sheet sizes go to pixels through the Excel metrics, then to millimetres through the
            // printer specs.
            var actualCellWidthMilimeters = _config.PrinterSpecs.ConvertPixelsToMilimeters(_config.ExcelMetrics.ConvertColumnWidthToPixels(actualCellWidth)); // mm

            var actualRowHeightMilimeters = _config.PrinterSpecs.ConvertPixelsToMilimeters(_config.ExcelMetrics.ConvertRowHeightToPixels(actualRowHeight)); // mm

            // Converts the spanned sheet width with LinearRangeConverter, taking the sheet range
            // 0..rowWidth and the printer range 0..print width in millimetres.
            var imageCellWidthMilimeters = LinearRangeConverter.ConvertRange(0, rowWidth, 0, _config.PrinterSpecs.PrintWidthInMilimeters, actualCellWidth);

            // Scales the anchored area's millimetre size to that target width while keeping its
            // aspect ratio.
            var resizedAspectRatio = ResizeByWidth(new Size(actualCellWidthMilimeters, actualRowHeightMilimeters), imageCellWidthMilimeters); // mm

            var countCol = source.Anchor.EndCol - source.Anchor.StartCol + 1;

            // Sums the columns before the anchor, counting from column 1. With StartCol 1 the loop
            // does not run and the result is 0.
            var precedingCellWidth = GetColumnsWidth(_config, 1, source.Anchor.StartCol - 1);

            var precedingCellWidthInMilimeters = LinearRangeConverter.ConvertRange(0, rowWidth, 0, _config.PrinterSpecs.PrintWidthInMilimeters, precedingCellWidth);

            var countRow = source.Anchor.EndRow - source.Anchor.StartRow + 1;

            // The width fraction is the spanned cells plus Dx2 minus the preceding width, divided
            // by countCol*ColDelta, and it scales the resized width. The height uses Dy2 - Dy1
            // over countRow*RowDelta in the same way. Example: one row with Dy1 0 and Dy2 255
            // gives (0 + 255 - 0) / 255 = 1, the full height.
            var doubleLeft = (((countCol - 1) * ColDelta) + source.Anchor.Dx2 - precedingCellWidthInMilimeters) / (countCol * ColDelta) * resizedAspectRatio.Width;
            var doubleHeight = (((countRow - 1) * RowDelta) + source.Anchor.Dy2 - source.Anchor.Dy1) / (countRow * RowDelta) * resizedAspectRatio.Height;

            // Heights are multiplied by DotsPerMilimeter to turn millimetres into dots. The result
            // is made monochrome so CreateLines sees only white and non-white pixels.
            var resizedBitmap = source.Resize(new BitmapRect(0, 0, doubleLeft, doubleHeight * _config.PrinterSpecs.DotsPerMilimeter, _config.PrinterSpecs.PrintWidthInMilimeters, resizedAspectRatio.Height * _config.PrinterSpecs.DotsPerMilimeter));
            return resizedBitmap.ToMonochrome();
        }

        private int GetColumnsWidth(Config config, int startColumn, int endColumn)
        {
            var cellWidth = 0;
            // The range is inclusive; when endColumn is below startColumn the sum is 0.
            for (var i = startColumn; i <= endColumn; i++)
            {
                cellWidth += config.PrintingFile.GetColWidth(i);
            }

            return cellWidth;
        }

        private int GetRowsHeight(Config config, int startRow, int endRow)
        {
            var cellWidth = 0;
            for (var i = startRow; i <= endRow; i++)
            {
                cellWidth += config.PrintingFile.GetRowHeight(i);
            }

            return cellWidth;
        }

        /// <summary>
        /// Example: a 40 x 20 size with newWidth 80 gives a ratio of 0.5 and a new height of 40.
        /// </summary>
        private Size ResizeByWidth(Size imageSize, int newWidth)
        {
            var ratio = (float)imageSize.Width / newWidth;
            return new Size(newWidth, imageSize.Height / ratio);
        }
    }
}

/*
 * Converts the parsed spreadsheet rows and their images into one ZPL label and encodes it with the
 * configured code page. Rows are parsed once in the constructor. GetZplString writes the header
 * and charset, lays out text blocks row by row, then places images, and only after that writes the
 * label length, because both passes grow _labelLength. ExcelMetrics turns spreadsheet widths and
 * heights into pixels, which are then mapped onto the printable width in dots.
 */
using System.Collections.Generic;
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Cells;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Rows;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Utils;
using ExcelToIntermecPrintEngine.Core.Extensions;
using ExcelToIntermecPrintEngine.Core.Parsers;

namespace ExcelToIntermecPrintEngine.ZPL
{
    internal class XlsToZplConverter : IXlsConverter
    {
        /// <summary>
        /// Anchor offsets are read as fractions of a cell: Dx counts 1024ths of a column width and
        /// Dy counts 255ths of a row height.
        /// </summary>
        private const double ColDelta = 1024.0;
        private const double RowDelta = 255.0;
        private readonly ZplConfig _config;
        private readonly RowParser _rowParser;
        private IEnumerable<Row> _parsedRows;
        /// <summary>
        /// Label length in dots. The block pass sets it to the bottom of the last drawn row plus
        /// the bottom margin, and the image pass can only raise it.
        /// </summary>
        private int _labelLength;

        public XlsToZplConverter(ZplConfig config)
        {
            _config = config;
            _rowParser = new RowParser(_config);
            _parsedRows = _rowParser.ParseRows();
        }

        public byte[] Parse()
        {
            var zplCommand = GetZplString();
            return Portable.Text.Encoding.GetEncoding(_config.PrinterSettings.EncodingCodepage).GetBytes(zplCommand);
        }

        private List<ZplBlock> GenerateZplBlocks()
        {
            var zplBlocks = new List<ZplBlock>();
            // The font mapper's scale factor must be set before any block is built, because
            // ZplBlock asks it for font heights when rendered. ZplConfig passes a ZplFontMapper to
            // its base, which the cast below relies on.
            var yOffset = _config.TopPrintMarginDots;
            ((ZplFontMapper)_config.FontMapper).SetScaleFactor(GetScaleFactor());

            foreach (Row row in _parsedRows)
            {
                // Hidden rows take no vertical space.
                if (row.Hidden) continue;

                var isBlockDrawed = false;
                var xOffset = _config.LeftPrintMarginDots;

                int rowHeight = _config.PrintingFile.GetRowHeight(row.RowIndex);
                int desiredRowHeight = ScaleHeightToLabel(rowHeight);

                // blockCell is the cell whose text the open block draws. blockWidth sums the
                // spreadsheet width of every cell since the block opened. blockXCPoint tracks the
                // scaled x of the current cell and is used for border-only blocks.
                Cell blockCell = null;
                int blockXCPoint = _config.LeftPrintMarginDots;
                int blockWidth = 0;
                int blockBorderWidth = 0;
                foreach (Cell cell in row.Cells)
                {
                    var cellWidthInExcelUnits = GetCellWidthInExcelUnits(cell);
                    var desiredCellWidth = ScaleWidthToLabel(cellWidthInExcelUnits);

                    // A cell opens a new block when it has a value or is merged, or when the open
                    // block's cell is merged or not left-aligned. Otherwise the cell is absorbed
                    // into the open block, so left-aligned text runs over the empty cells to its
                    // right. Example: "Total" in A, empty B and "5" in C give the blocks A+B and
                    // C; if A were centred, B would open its own block.
                    if (!string.IsNullOrEmpty(cell.Value) || cell.MergedColumnsCount > 1 || (blockCell != null && (blockCell.Format.HAlignment != HorizontalAlignment.Left || blockCell.MergedColumnsCount > 1)))
                    {
                        if (blockCell == null)
                        {
                            // Empty cells before the first block only push the start position
                            // right.
                            var blockWidthInDots = ScaleWidthToLabel(blockWidth);
                            xOffset += blockWidthInDots;
                            blockWidth = 0;
                            blockBorderWidth = 0;

                            blockCell = cell;
                        }
                        else
                        {
                            var desiredBlockWidth = ScaleWidthToLabel(blockWidth);
                            zplBlocks.Add(new ZplBlock(xOffset, yOffset, desiredBlockWidth, desiredRowHeight, ScaleWidthToLabel(blockBorderWidth), blockCell, _config));
                            isBlockDrawed = true;

                            xOffset += desiredBlockWidth;
                            blockCell = cell;
                            blockWidth = 0;
                            blockBorderWidth = 0;
                        }
                    }
                    else if (cell.Format.BorderStyle != BottomBorderStyle.None)
                    {
                        // An empty cell that opens nothing but has a bottom border gets its own
                        // border-only block at its own x, with a border as wide as the cell.
                        zplBlocks.Add(new ZplBlock(blockXCPoint, yOffset, desiredCellWidth, desiredRowHeight, desiredCellWidth, cell, _config));
                        isBlockDrawed = true;
                    }

                    blockWidth += cellWidthInExcelUnits;
                    blockXCPoint += desiredCellWidth;

                    // This is set once per block, right after its first cell is added. The border
                    // under a block therefore spans only that cell's (possibly merged) width, not
                    // the empty cells it absorbed.
                    if (blockBorderWidth == 0)
                    {
                        blockBorderWidth = blockWidth;
                    }
                }

                if (blockCell != null)
                {
                    var desiredBlockWidth = ScaleWidthToLabel(blockWidth);
                    zplBlocks.Add(new ZplBlock(xOffset, yOffset, desiredBlockWidth, desiredRowHeight, ScaleWidthToLabel(blockBorderWidth), blockCell, _config));
                    isBlockDrawed = true;
                }

                yOffset += desiredRowHeight;
                // Rows that drew nothing still advance yOffset but do not extend the label, so
                // trailing empty rows are cut off.
                if (isBlockDrawed)
                {
                    _labelLength = yOffset;
                }
            }

            _labelLength += _config.BottomPrintMarginDots;

            return zplBlocks;
        }

        private List<ZplImage> GenerateZplImages()
        {
            var images = new List<ZplImage>();
            foreach (Row row in _parsedRows)
            {
                foreach (KeyValuePair<Position, IBitmap> kvp in row.Bitmaps)
                {
                    IBitmap image = kvp.Value;
                    Size size = CalculateImageOffset(image);

                    // Each image is resized to its anchored size in dots and made monochrome
                    // before packing.
                    Size desiredSize = CalculateDesiredSize(image);
                    IBitmap resizedImage = image.Resize(new BitmapRect(0, 0, desiredSize.Width, desiredSize.Height, desiredSize.Width, desiredSize.Height));

                    images.Add(new ZplImage(resizedImage.ToMonochrome(), (int)size.Width, (int)size.Height));

                    // size.Height already includes the top margin, so this is the image's bottom
                    // edge plus the bottom margin.
                    int imageHeight = ((int)size.Height + (int)desiredSize.Height + _config.BottomPrintMarginDots);
                    if (imageHeight > _labelLength)
                    {
                        _labelLength = imageHeight;
                    }
                }
            }

            return images;
        }

        private string GetZplString()
        {
            var commandBuilder = new System.Text.StringBuilder($"^XA\n^MMT\n");
            var zplCharset = GetZplCharset();
            commandBuilder.AppendLine($"^CI{zplCharset}");
            // Blocks must be generated before images, because the block pass assigns _labelLength
            // and the image pass compares against it.
            List<ZplBlock> blocks = GenerateZplBlocks();
            List<ZplImage> images = GenerateZplImages();

            commandBuilder.AppendLine($"^LL{_labelLength}");
            foreach (var block in blocks)
            {
                commandBuilder.AppendLine(block.ToZplString());
            }

            foreach (var image in images)
            {
                commandBuilder.AppendLine(image.ToZplString(true));
            }

            commandBuilder.AppendLine("^XZ");
            return commandBuilder.ToString();
        }

        private int ScaleWidthToLabel(int widthInExcelUnits)
        {
            var convertedWidth = _config.ExcelMetrics.ConvertColumnWidthToPixels(widthInExcelUnits);
            return ScaleToLabel(convertedWidth);
        }

        private int ScaleHeightToLabel(int heightInExcelUnits)
        {
            var convertedHeight = _config.ExcelMetrics.ConvertRowHeightToPixels(heightInExcelUnits);
            return ScaleToLabel(convertedHeight);
        }

        private int ScaleToLabel(double pixelMeasurement)
        {
            // Maps a pixel measurement from the range 0 to the page width in pixels onto 0 to the
            // printable width in dots. The page width comes from the row parser.
            var availableWidth = _config.PrinterSpecs.PrintWidthInMilimeters * _config.PrinterSpecs.DotsPerMilimeter;
            availableWidth -= (_config.LeftPrintMarginDots + _config.RightPrintMarginDots);
            var pageWidth = _config.ExcelMetrics.ConvertColumnWidthToPixels(_rowParser.PageWidthInExcelUnits);
            return LinearRangeConverter.ConvertRange(0.0, pageWidth, 0, availableWidth, pixelMeasurement);
        }

        private double GetScaleFactor()
        {
            // This is the printable width divided by the page width, computed as in ScaleToLabel.
            // Example: 100 mm at 8 dots per mm, minus two 20-dot margins, is 760 dots; a 380-pixel
            // page gives a factor of 2.0.
            var availableWidth = _config.PrinterSpecs.PrintWidthInMilimeters * _config.PrinterSpecs.DotsPerMilimeter - (_config.LeftPrintMarginDots + _config.RightPrintMarginDots);
            var pageWidth = _config.ExcelMetrics.ConvertColumnWidthToPixels(_rowParser.PageWidthInExcelUnits);
            return availableWidth / pageWidth;
        }

        private string GetZplCharset()
        {
            // Code pages not listed fall back to ^CI28. For code page 20127, the result is chosen
            // by CharacterSet through GetAsciiCharset.
            var zplCodepage = "28";
            switch (_config.PrinterSettings.EncodingCodepage)
            {
                case 20127:
                    zplCodepage = GetAsciiCharset(_config.PrinterSettings.CharacterSet);
                    break;
                case 850:
                    zplCodepage = "13";
                    break;
                case 1250:
                    zplCodepage = "31";
                    break;
                case 1252:
                    zplCodepage = "27";
                    break;
                case 1253:
                    zplCodepage = "34";
                    break;
                case 1254:
                    zplCodepage = "35";
                    break;
                case 1255:
                    zplCodepage = "36";
                    break;
                case 1200:
                    zplCodepage = "30";
                    break;
                case 1201:
                    zplCodepage = "29";
                    break;
            }
            return zplCodepage;
        }

        private string GetAsciiCharset(int charset)
        {
            // CharacterSet 0, and any value outside 1 to 7, gives "0".
            var zplCharset = "0";
            switch (charset)
            {
                case 1:
                    zplCharset = "8";
                    break;
                case 2:
                    zplCharset = "6";
                    break;
                case 3:
                    zplCharset = "2";
                    break;
                case 4:
                    zplCharset = "4";
                    break;
                case 5:
                    zplCharset = "5";
                    break;
                case 6:
                    zplCharset = "9";
                    break;
                case 7:
                    zplCharset = "10";
                    break;
            }
            return zplCharset;
        }

        private int GetCellWidthInExcelUnits(Cell cell)
        {
            int width = 0;
            // A merged cell's width is the sum of its columns, starting at its own column. A count
            // of zero gives zero.
            for (int i = 0; i < cell.MergedColumnsCount; i++)
            {
                width += _config.PrintingFile.GetColWidth(cell.Position.Column + i);
            }

            return width;
        }

        private Size CalculateImageOffset(IBitmap image)
        {
            int imageXoffs = 0;
            int imageYoffs = 0;
            // Columns and rows are numbered from 1 here. Each preceding column and row is scaled
            // separately and summed, then the anchor's fraction of its start cell is added.
            // Example: Dx1 = 512 in a 2000-unit column adds the scaled width of 1000 units.
            for (int c = 1; c < image.Anchor.StartCol; c++)
            {
                imageXoffs += ScaleWidthToLabel(_config.PrintingFile.GetColWidth(c));
            }

            for (int r = 1; r < image.Anchor.StartRow; r++)
            {
                imageYoffs += ScaleHeightToLabel(_config.PrintingFile.GetRowHeight(r));
            }

            imageXoffs += ScaleWidthToLabel((int)((image.Anchor.Dx1 / ColDelta) * _config.PrintingFile.GetColWidth(image.Anchor.StartCol)));
            imageYoffs += ScaleHeightToLabel((int)((image.Anchor.Dy1 / RowDelta) * _config.PrintingFile.GetRowHeight(image.Anchor.StartRow)));

            return new Size(imageXoffs + _config.LeftPrintMarginDots, imageYoffs + _config.TopPrintMarginDots);
        }

        private Size CalculateDesiredSize(IBitmap image)
        {
            // The width spans StartCol to EndCol inclusive, minus the part of the start column
            // before Dx1 and the part of the end column after Dx2. Example: two 1000-unit columns
            // with Dx1 = 256 and Dx2 = 768 lose 250 at each end, leaving 1500 units to scale.
            var desiredImageWidth = GetColumnsWidth(_config, image.Anchor.StartCol, image.Anchor.EndCol);
            var desiredImageHeight = GetRowsHeight(_config, image.Anchor.StartRow, image.Anchor.EndRow);
            int deltaX1 = (int)((image.Anchor.Dx1 / ColDelta) * _config.PrintingFile.GetColWidth(image.Anchor.StartCol));
            int deltaY1 = (int)((image.Anchor.Dy1 / RowDelta) * _config.PrintingFile.GetRowHeight(image.Anchor.StartRow));
            int deltaX2 = (int)((1 - image.Anchor.Dx2 / ColDelta) * _config.PrintingFile.GetColWidth(image.Anchor.EndCol));
            int deltaY2 = (int)((1 - image.Anchor.Dy2 / RowDelta) * _config.PrintingFile.GetRowHeight(image.Anchor.EndRow));

            desiredImageWidth -= (deltaX1 + deltaX2);
            desiredImageHeight -= (deltaY1 + deltaY2);

            desiredImageWidth = ScaleWidthToLabel(desiredImageWidth);
            desiredImageHeight = ScaleHeightToLabel(desiredImageHeight);

            return new Size(desiredImageWidth, desiredImageHeight);
        }

        private int GetColumnsWidth(Config config, int startCol, int endCol)
        {
            int width = 0;
            for (int c = startCol; c <= endCol; c++)
            {
                width += config.PrintingFile.GetColWidth(c);
            }

            return width;
        }

        private int GetRowsHeight(Config config, int startRow, int endRow)
        {
            int height = 0;
            for (int c = startRow; c <= endRow; c++)
            {
                height += config.PrintingFile.GetRowHeight(c);
            }

            return height;
        }
    }
}

/*
 * Builds the printable rows of the sheet. The constructor finds the last column of the first
 * printed page and the total width up to it. ParseRows then loads every image and walks each row
 * across those columns. Each single cell or merged span becomes one Cell through CellParser. Each
 * picture is attached as a bitmap to the first cell found inside its anchor, and rows are kept
 * only when they are not empty.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Rows;
using System.Collections.Generic;
using System.Linq;

namespace ExcelToIntermecPrintEngine.Core.Parsers
{
    internal class RowParser
    {
        private readonly Config _config;
        /// <summary>
        /// This is the summed width of all printed columns, in spreadsheet width units.
        /// </summary>
        private int _rowWidth;
        /// <summary>
        /// This is the last printed column, 1-based and inclusive.
        /// </summary>
        private int _pageBreak;
        /// <summary>
        /// Images are filled by LoadImages and searched by GetImage; their IsInRow flags persist
        /// across the scan.
        /// </summary>
        private readonly List<Image> _images;

        public RowParser(Config config)
        {
            _config = config;
            _images = new List<Image>();

            // This runs in the constructor so that _pageBreak and PageWidthInExcelUnits are set
            // before ParseRows uses them.
            FindFirstPageBreak();
        }

        public int PageWidthInExcelUnits
        {
            get
            {
                return _rowWidth;
            }
        }

        public List<Row> ParseRows()
        {
            var cellParser = new CellParser(_config.PrintingFile, _config.DateProvider);
            var rows = new List<Row>();

            // Images must be loaded before the scan, since GetImage searches this list.
            LoadImages();

            // Rows and columns are 1-based and inclusive.
            for (int row = 1; row <= _config.PrintingFile.RowCount; row++)
            {
                var rowObj = new Row(_config.PrintingFile.GetRowHidden(row));

                for (int col = 1; col <= _pageBreak; col++)
                {
                    var image = GetImage(row, col);

                    var cellWidth = 0;
                    // A ColCount above 1 means the cell starts a merge spanning Left to Right.
                    var mergeRange = _config.PrintingFile.CellMergedBounds(row, col);

                    if (mergeRange.ColCount > 1)
                    {
                        // A merged cell's width is the sum of its columns, so widths 10, 12 and 8
                        // give 30. If no picture was found at col, the first one anchored on any
                        // spanned column is used.
                        for (int i = mergeRange.Left; i <= mergeRange.Right; i++)
                        {
                            cellWidth += _config.PrintingFile.GetColWidth(i);

                            if (image == null)
                            {
                                image = GetImage(row, i);
                            }
                        }

                        rowObj.AddCell(cellParser.ParseCell(row, col, cellWidth, mergeRange.ColCount));
                        // The loop increment then moves on to Right + 1. The bitmap added below is
                        // therefore keyed by the span's last column.
                        col = mergeRange.Right; // skip merged cols
                    }
                    else
                    {
                        cellWidth += _config.PrintingFile.GetColWidth(col);
                        rowObj.AddCell(cellParser.ParseCell(row, col, cellWidth, mergeRange.ColCount));
                    }

                    // IsInRow makes each picture appear once, even when its anchor covers several
                    // rows or columns.
                    if (image != null && !image.IsInRow)
                    {
                        var bitmap = image.GetBitmap();
                        rowObj.AddBitmap(bitmap, new Position(col, row));
                        image.IsInRow = true;
                    }
                }

                // A row is kept only if it has cells or bitmaps.
                if (!rowObj.IsEmpty)
                {
                    rows.Add(rowObj);
                }
            }

            return rows;
        }

        private void FindFirstPageBreak()
        {
            // With no vertical break, every column prints.
            _pageBreak = _config.PrintingFile.ColCount;
            _rowWidth = 0;
            for (int col = 1; col <= _config.PrintingFile.ColCount; col++)
            {
                _rowWidth += _config.PrintingFile.GetColWidth(col);

                // At the first vertical break, any merge crossing it widens the page. If column 5
                // has the break and a row merges columns 4 to 7, the widths of 6 and 7 are added
                // and the page ends at 7.
                if (_config.PrintingFile.HasVPageBreak(col))
                {
                    _pageBreak = col;

                    for (int row = 1; row <= _config.PrintingFile.RowCount; row++)
                    {
                        var bounds = _config.PrintingFile.CellMergedBounds(row, col);
                        if (bounds.Right > _pageBreak)
                        {
                            for (int i = 1; i <= (bounds.Right - _pageBreak); i++)
                            {
                                _rowWidth += _config.PrintingFile.GetColWidth(_pageBreak + i);

                            }
                            _pageBreak = bounds.Right;
                        }
                    }
                    // Only the first break counts; later breaks are never examined.
                    return;
                }
            }
        }

        private void LoadImages()
        {
            if (_config.PrintingFile.ImageCount > 0)
            {
                // Image indices are 1-based.
                for (int i = 1; i <= _config.PrintingFile.ImageCount; i++)
                {
                    _images.Add(_config.PrintingFile.GetImage(i));
                }
            }
        }

        private Image GetImage(int row, int column)
        {
            // This is an inclusive rectangle test, and when pictures overlap, the one loaded first
            // wins.
            return _images.FirstOrDefault(
                x => row >= x.Anchor.StartRow &&
                x.Anchor.EndRow >= row &&
                column >= x.Anchor.StartCol &&
                x.Anchor.EndCol >= column);
        }
    }
}

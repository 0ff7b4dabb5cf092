/*
 * Base type for a parsed cell that keeps its position, raw text, width and format. It copies
 * wrapping and alignment out of the CellFormat so callers read them straight from the cell.
 * Subclasses turn the raw text into printable text in GetFormattedValue.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;
using System;
using System.Collections.Generic;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Cells
{
    public abstract class Cell
    {
        public const string DefaultCellFormat = "GENERAL";

        protected Cell(CellFormat format, Position position, string value, int cellWidth)
        {
            Position = position;
            WrapText = format.WrapText;
            HAlignment = format.HAlignment;
            Format = format;
            Value = value;
            CellWidth = cellWidth;
            Chunks = new List<string>();

            // Starts as a single column; the public setter lets a caller record a wider merge.
            MergedColumnsCount = 1;
        }

        public Position Position { get; private set; }

        public bool WrapText { get; private set; }

        public HorizontalAlignment HAlignment { get; }

        public string Value { get; }

        public int CellWidth { get; }

        public List<string> Chunks { get; }

        public CellFormat Format { get;}

        public int MergedColumnsCount { get; set; }

        public abstract string GetFormattedValue(IFormatProvider cultureInfo);
    }
}

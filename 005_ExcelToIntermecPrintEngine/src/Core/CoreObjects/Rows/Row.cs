/*
 * Represents one sheet row as its cells and the bitmaps anchored in it, with the bitmaps keyed by
 * position. RowParser fills it and keeps it only when IsEmpty is false, meaning it has cells or
 * bitmaps.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Cells;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Rows
{
    public class Row
    {
        public List<Cell> Cells { get; } = new List<Cell>();

        public Dictionary<Position, IBitmap> Bitmaps { get; } = new Dictionary<Position, IBitmap>();

        public Row(bool isHidden)
        {
            Hidden = isHidden;
        }

        public bool Hidden { get; }

        public bool IsEmpty => !Cells.Any() && !Bitmaps.Any();

        public int RowIndex
        {
            get
            {
                // The index is taken from the first cell, so a row with only bitmaps reports 0.
                if (!Cells.Any())
                {
                    return 0;
                }

                return Cells[0].Position.Row;
            }
        }

        public void AddCell(Cell cell)
        {
            Cells.Add(cell);
        }

        internal void AddBitmap(IBitmap bitmap, Position position)
        {
            // Dictionary.Add throws if a bitmap is already stored at the same position.
            Bitmaps.Add(position, bitmap);
        }
    }
}

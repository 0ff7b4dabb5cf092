namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    /// <summary>
    /// A cell's place in the sheet; equal positions name the same cell, so it can key a dictionary.
    /// </summary>
    public struct Position
    {
        public Position(int column, int row)
        {
            Column = column;
            Row = row;
        }

        public int Column { get; }

        public int Row { get; }
    }
}

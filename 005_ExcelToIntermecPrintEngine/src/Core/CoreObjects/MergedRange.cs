/*
 * Records the columns a merged cell spans, Left to Right inclusive, and their count; RowParser
 * treats a count above 1 as a merge.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    public class MergedRange
    {
        public MergedRange(int left, int right, int colCount)
        {
            Left = left;
            Right = right;
            ColCount = colCount;
        }

        public int Left { get; set; }

        public int Right { get; set; }

        public int ColCount { get; set; }
    }
}

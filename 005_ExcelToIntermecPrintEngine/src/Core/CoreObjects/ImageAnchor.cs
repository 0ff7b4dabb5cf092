/*
 * Describes where a picture sits on the sheet: the first and last column and row it covers, four
 * offset values, and its width and height as a Size. RowParser matches a cell to a picture when
 * the cell lies inside these inclusive column and row bounds.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    public class ImageAnchor
    {
        public ImageAnchor(double width, double height, int startCol, int endCol, int startRow, int endRow, int dx1, int dx2, int dy1, int dy2)
        {
            StartCol = startCol;
            EndCol = endCol;
            StartRow = startRow;
            EndRow = endRow;
            Dx1 = dx1;
            Dx2 = dx2;
            Dy1 = dy1;
            Dy2 = dy2;
            Size = new Size(width, height);
        }

        public Size Size { get; private set; }

        public int StartCol { get; }

        public int EndCol { get; }

        public int StartRow { get; }

        public int EndRow { get; }

        public int Dx1 { get; set; }

        public int Dx2 { get; set; }

        public int Dy1 { get; set; }

        public int Dy2 { get; set; }
    }
}

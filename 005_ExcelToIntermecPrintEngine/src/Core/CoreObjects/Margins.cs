/*
 * Holds four margin values, set once in the constructor and read through get-only properties.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    /// <summary>
    /// The sheet's print margins in inches.
    /// </summary>
    public class Margins
    {
        /// <summary>
        /// Arguments go in left, top, right, bottom order.
        /// </summary>
        public Margins(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }
    }
}

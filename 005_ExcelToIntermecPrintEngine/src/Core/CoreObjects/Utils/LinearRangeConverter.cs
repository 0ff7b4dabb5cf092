/*
 * Maps a value linearly from one range onto another and truncates toward zero; for example, 5 in
 * 0..10 maps onto 0..200 as 100.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Utils
{
    public static class LinearRangeConverter
    {
        public static int ConvertRange(int originalStart, int originalEnd, int newStart, int newEnd, int value)
        {
            // Casting to double keeps the ratio from being integer division; equal original bounds
            // divide by zero.
            var ratio = (double)(newEnd - newStart) / (originalEnd - originalStart);
            return (int)(newStart + (value - originalStart) * ratio);
        }

        public static int ConvertRange(double originalStart, double originalEnd, int newStart, int newEnd, double value)
        {
            var ratio = (newEnd - newStart) / (originalEnd - originalStart);
            return (int)(newStart + (value - originalStart) * ratio);
        }
    }
}

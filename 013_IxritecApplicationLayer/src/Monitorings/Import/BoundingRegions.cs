/*
 * Reduces four polygon corner points to the axis-aligned rectangle enclosing them: the smallest x
 * and y give the top-left corner and the largest give the bottom-right, whatever order the corners
 * arrive in.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    internal class BoundingRegions
    {
        internal BoundingRegions(int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4)
        {
            var x = new List<int>() { x1, x2, x3, x4 };
            var y = new List<int>() { y1, y2, y3, y4 };

            TopLeftX = x.Min();
            TopLeftY = y.Min();
            BottomRightX = x.Max();
            BottomRightY = y.Max();
        }

        internal int TopLeftX { get; }
        internal int TopLeftY { get; }
        internal int BottomRightX { get; }
        internal int BottomRightY { get; }
    }
}

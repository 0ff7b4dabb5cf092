/*
 * A visit priority value with a display color, plus a choice of white or black text for that
 * color.
 */
using System;
using System.Globalization;

namespace Ixritec.ApplicationLayer.Customers
{
    public class VisitPriority
    {
        public int Value { get; internal set; }

        public bool IsDaysLeft { get; internal set; }

        public string Color { get; internal set; }

        public string GetTextColor()
        {
            // Color formatted like #RRGGBB
            int red = Color == null ? 0 : int.Parse(Color.Substring(1, 2), NumberStyles.HexNumber);
            int green = Color == null ? 0 : int.Parse(Color.Substring(3, 2), NumberStyles.HexNumber);
            int blue = Color == null ? 0 : int.Parse(Color.Substring(5, 2), NumberStyles.HexNumber);

            int threshold = 105;
            // Weighted brightness, rounded by Convert.ToInt32; the text is white when it is at
            // most 150. Example: #336699 gives 51, 102 and 153, so delta is 97 and white is
            // returned. A null Color gives 0, which is also white.
            int delta = Convert.ToInt32((red * 0.2) + (green * 0.7) + (blue * 0.1));

            if ((255 - delta) >= threshold)
            {
                return "#FFFFFF";
            }

            return "#000000";
        }
    }
}

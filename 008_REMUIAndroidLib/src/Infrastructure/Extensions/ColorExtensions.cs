/*
 * Turns an Android Color into a hex string in alpha-first order. For example, opaque red (A=255,
 * R=255, G=0, B=0) becomes "#FFFF0000".
 */
using Android.Graphics;
using System;

namespace REMUI.Android.Lib.Infrastructure.Extensions;

internal static class ColorExtensions
{
    //https://stackoverflow.com/questions/30453979/how-to-convert-color-to-hex-string-and-vice-versa
    internal static string ToHex(this Color color)
    {
        var red = color.R;
        var green = color.G;
        var blue = color.B;
        var alpha = color.A;

        // Each channel is formatted as exactly two upper-case hex digits, so the result is always
        // nine characters long.
        return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", alpha, red, green, blue);
    }
}

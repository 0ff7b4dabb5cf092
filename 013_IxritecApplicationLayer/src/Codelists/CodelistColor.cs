/*
 * Compares code-list colours by value: two instances are equal when their Color strings match and
 * their optional DefaultColor palettes match.
 */
using System;
using Ixritec.ApplicationLayer.Core.ColorPalettes;

namespace Ixritec.ApplicationLayer.Codelists
{
    public class CodelistColor
    {
        public string Color { get; internal set; }

        public Nullable<ColorPalette> DefaultColor { get; internal set; }

        public override bool Equals(object obj)
        {
            // Starts from reference equality, so null or an object of another type gives false.
            var result = base.Equals(obj);
            var color = obj as CodelistColor;

            if (color != null && Color == color.Color && DefaultColor == color.DefaultColor)
            {
                result = true;
            }

            return result;
        }
    }
}

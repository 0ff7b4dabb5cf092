namespace Ixritec.ApplicationLayer.Core.ColorPalettes
{
    using System;

    /// <summary>
    /// Stores a palette color in application settings by its name, for example "Blue".
    /// </summary>
    internal class ColorToApplicationSettingStringConverter
    {
        public ColorPalette GetColorType(string storedColor)
        {
            return (ColorPalette)Enum.Parse(typeof(ColorPalette), storedColor);
        }

        public string GetColorType(ColorPalette color)
        {
            return color.ToString();
        }
    }
}

using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    public class Font
    {
        /// <summary>
        /// Integer division drops the remainder, so 230 twentieths gives 11 points, not 11.5.
        /// </summary>
        public Font(string name, int size20, FontStyle style)
        {
            Name = name;
            Size = size20 / 20; // it is primary expressed in twentieths of a point, so it must be divided by 20, see remarks in http://msdn.microsoft.com/en-us/library/aa358225.aspx
            Style = style;
        }

        public string Name { get; set; }

        public int Size { get; set; }

        public FontStyle Style { get; set; }
    }
}

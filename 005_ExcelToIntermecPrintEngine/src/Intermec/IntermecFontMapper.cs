/*
 * Maps a font's point size to a size level: up to 11 gives 1, 12 to 14 gives 2, and 15 and above
 * gives 3. A size that matches no range keeps 1.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.Intermec
{
    public class IntermecFontMapper : IFontMapper
    {
        public int GetHeight(Font font)
        {
            int size = 1;
            if (font.Size <= 11)
            {
                size = 1;
            }
            else if (font.Size >= 12 && font.Size <= 14)
            {
                size = 2;
            }
            else if (font.Size >= 15)
            {
                size = 3;
            }

            return size;
        }
    }
}

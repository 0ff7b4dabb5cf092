/*
 * Maps a cell Font to an integer height.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface IFontMapper
    {
        int GetHeight(Font font);
    }
}

/*
 * A named worksheet whose cells are addressed by row and column. Reading a cell can return null,
 * and writing accepts either a cell value or a plain string.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.IO
{
    public interface IExcelWorksheet
    {
        string Name { get; }

        Task<IExcelCellValue?> ReadCellValueAsync(int row, int column);

        Task WriteCellValueAsync(int row, int column, IExcelCellValue cellValue);

        Task WriteStringAsync(int row, int column, string stringValue);
    }
}

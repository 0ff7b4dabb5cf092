/*
 * Reads and writes single cells of one sheet of a shared XlsFile, addressing the sheet by its
 * stored index rather than by whichever sheet is active.
 */
using System.Threading.Tasks;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.IO
{
    internal class ExcelWorksheet : IExcelWorksheet
    {
        private readonly string _sheetName;
        private readonly int _sheetIndex;
        /// <summary>
        /// Cell format index: each read stores the format of the cell it read here, and every later
        /// write on this worksheet applies that same format; it stays -1 until the first read.
        /// </summary>
        private int _xf = -1;
        private readonly XlsFile _xls;

        public ExcelWorksheet(string sheetName, int sheetIndex, XlsFile xls)
        {
            _sheetName = sheetName;
            _sheetIndex = sheetIndex;
            _xls = xls;
        }

        public string Name => _sheetName;

        public async Task<IExcelCellValue> ReadCellValueAsync(int row, int column)
        {
            return new ExcelCellValue(_xls.GetCellValue(_sheetIndex, row, column,
                ref _xf));
        }

        public async Task WriteCellValueAsync(int row, int column, IExcelCellValue cellValue)
        {
            // The value must be an ExcelCellValue, otherwise the cast throws InvalidCastException.
            _xls.SetCellValue(_sheetIndex, row, column, ((ExcelCellValue)cellValue).RawValue, _xf);
        }

        public async Task WriteStringAsync(int row, int column, string value)
        {
            _xls.SetCellValue(_sheetIndex, row, column, value, _xf);
        }
    }

    public class ReadCellValueException : System.Exception
    {
        public ReadCellValueException(string message) : base(message)
        {
        }
    }
}

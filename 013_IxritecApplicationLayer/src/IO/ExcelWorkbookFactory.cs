/*
 * Loads a file's contents into a new in-memory spreadsheet and wraps it as a workbook, turning a
 * FlexCel failure while reading into an OpenExcelFileException that carries the library's message.
 */
using System;
using System.Threading.Tasks;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.IO
{
    internal class ExcelWorkbookFactory : IExcelWorkbookFactory
    {
        public async Task<IExcelWorkbook> CreateAsync(IFile file)
        {
            XlsFile xls = new XlsFile();
            try
            {
                using (var stream = await file.OpenStreamForWriteAsync())
                {
                    xls.Open(stream);
                }
            }
            catch (FlexCelException exc)
            {
                // Only FlexCelException is translated here, and the original exception is not
                // attached, so only its message text survives.
                throw new OpenExcelFileException(
                    $"Error occured while opening file with message: {exc.Message}");
            }

            return new ExcelWorkbook(xls);
        }
    }

    public class OpenExcelFileException : Exception
    {
        public OpenExcelFileException(string message) : base(message)
        {
        }
    }
}

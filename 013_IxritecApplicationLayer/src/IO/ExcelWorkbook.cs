/*
 * Exposes one opened spreadsheet as a workbook: it lists its sheets, appends new ones and writes
 * the whole book out as an xlsx file into a folder. Every worksheet object it hands out holds the
 * same XlsFile as the workbook, so edits made through any sheet land in that one in-memory book
 * and reach storage only when Save is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.IO
{
    internal class ExcelWorkbook : IExcelWorkbook
    {
        private readonly XlsFile _xls;

        public ExcelWorkbook(XlsFile xls)
        {
            _xls = xls;
        }

        public async Task<IEnumerable<IExcelWorksheet>> GetWorksheetsAsync()
        {
            List<IExcelWorksheet> result = new List<IExcelWorksheet>();
            // Sheet indexes are 1-based, so the loop runs from 1 to SheetCount inclusive; a book
            // with three sheets yields indexes 1, 2 and 3.
            for (int i = 1; i <= _xls.SheetCount; i++)
            {
                result.Add(new ExcelWorksheet(_xls.GetSheetName(i), i, _xls));
            }
            return result;
        }

        public async Task<IExcelWorksheet> CreateWorkSheet(string sheetName)
        {
            // AddSheet appends a sheet, which is made active and then renamed; the index is then
            // looked up by name.
            _xls.AddSheet();
            _xls.ActiveSheet = _xls.SheetCount;
            _xls.SheetName = sheetName;

            return new ExcelWorksheet(sheetName, _xls.GetSheetIndex(sheetName), _xls);
        }

        public async Task<IFile> Save(IFolder folder, string fileName)
        {
            IFile result = await folder.CreateFileAsync(fileName, true);
            using (Stream receiver = await result.OpenStreamForWriteAsync())
            {
                // The using block disposes the stream before the file is returned, so the caller
                // gets a file whose xlsx content has been fully written.
                _xls.Save(receiver, TFileFormats.Xlsx);
            }

            return result;
        }
    }
}

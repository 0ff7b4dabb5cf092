/*
 * An Excel workbook that lists and creates worksheets and saves itself to a folder under a file
 * name; the save result can be null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.IO
{
    public interface IExcelWorkbook
    {
        Task<IEnumerable<IExcelWorksheet>> GetWorksheetsAsync();

        Task<IExcelWorksheet> CreateWorkSheet(string sheetName);


        Task<IFile?> Save(IFolder folder, string fileName);
    }
}

/*
 * Opens an Excel workbook from a file; the result can be null.
 */
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.IO
{
    public interface IExcelWorkbookFactory
    {
        Task<IExcelWorkbook?> CreateAsync(IFile file);
    }
}

/*
 * Wraps an existing file path in an AndroidFile and returns it as an already completed task.
 */
using System.IO;
using System.Threading.Tasks;
using REMUI.Common.Infrastructure.Web;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Interfaces.IO;

namespace REMUI.Android.Lib.Infrastructure
{
    public class FileGetter : IFileGetter
    {
        public Task<IFile> GetFileAsync(string filePath)
        {
            IFile result = null;

            // A missing path, or a null or empty one that File.Exists rejects, yields null instead
            // of throwing.
            if (File.Exists(filePath))
            {
                result = new AndroidFile(filePath);
            }

            return Task.FromResult(result);
        }
    }
}

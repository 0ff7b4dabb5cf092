// Stand-in for REMUI.Common's file contracts: opening and picking files for the web UI.
using System.IO;
using System.Threading.Tasks;
using HeyRed.Mime;

namespace REMUI.Common.Infrastructure.Web.IO
{
    public interface IFileLauncher
    {
        Task OpenAsync(string filePath);
    }

    public interface IFilePicker
    {
    }

    /// <summary>
    /// A file on disk described by its full path, name and MIME type.
    /// </summary>
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string filePath)
        {
            FullPath = Path.GetFullPath(filePath);
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public string ContentType => MimeTypesMap.GetMimeType(FileName);
    }
}

/*
 * Folder contract for walking and changing a directory tree: it lists, finds and creates files and
 * subfolders as IFile and IFolder objects, and it can delete itself. CalculateSize is its only
 * synchronous member. Both files and folders have Try and Get lookup variants, and CreateFileAsync
 * defaults to not replacing an existing file.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DalleZo.Core.Interfaces.IO
{
    public interface IFolder
    {
        string Path { get; }
        string Name { get; }

        long CalculateSize();
        Task<IFile> CreateFileAsync(string fileName, bool replaceExisting = false, CancellationToken cancellationToken = default(CancellationToken));

        Task<IFile> TryGetFileAsync(string fileName, CancellationToken cancellationToken = default(CancellationToken));

        Task<IFile> GetFileAsync(string fileName, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Because params must come last, passing extensions positionally means supplying the token
        /// first, even as default.
        /// </summary>
        Task<IFile[]> GetFilesAsync(CancellationToken cancellationToken = default(CancellationToken), params string[] extensions);

        Task<IFolder> TryGetFolderAsync(string directoryName, CancellationToken cancellationToken = default(CancellationToken));

        Task<IFolder> GetFolderAsync(string directoryName, CancellationToken cancellationToken = default(CancellationToken));

        Task<IFolder[]> GetFoldersAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task<IFolder> CreateFolderAsync(string directoryName, CancellationToken cancellationToken = default(CancellationToken));

        Task DeleteAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}

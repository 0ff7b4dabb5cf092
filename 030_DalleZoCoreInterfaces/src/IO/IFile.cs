/*
 * File contract exposing name, path, size and creation time, plus async operations that each take
 * an optional CancellationToken. Content is read or written through the returned streams, while
 * delete, rename, copy into an IFolder and open act on the file itself. Rename and copy default to
 * not replacing an existing target.
 */
#region REFERENCES

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace DalleZo.Core.Interfaces.IO
{
    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        long Size { get; }
        DateTimeOffset DateCreated { get; }

        Task<Stream> OpenStreamForReadAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task<Stream> OpenStreamForWriteAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task DeleteAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task RenameAsync(string desiredFileName, bool replaceExising = false, CancellationToken cancellationToken = default(CancellationToken));

        Task CopyAsync(IFolder folder, string fileName, bool replaceExisting = false, CancellationToken cancellationToken = default(CancellationToken));

        Task<bool> OpenFileAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}

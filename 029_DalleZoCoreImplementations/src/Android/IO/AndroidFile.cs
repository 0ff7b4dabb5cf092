/*
 * Wraps one file path behind the IFile interface, running each blocking System.IO call on the
 * thread pool through Task.Run with ConfigureAwait(false). Streams are opened with
 * FileShare.ReadWrite and wrapped in a BufferedStream, and the caller must dispose them. CopyAsync
 * ties the pieces together: the target folder first creates an empty file, and that is what lets
 * the write stream, opened with FileMode.Open, find it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Diagnostics = System.Diagnostics;
using DalleZo.Core.Interfaces.IO;

namespace DalleZo.Core.Implementations.Android.IO
{
    public class AndroidFile : IFile
    {
        private readonly string _filePath;

        public AndroidFile(string filePath)
        {
            _filePath = filePath;
        }

        public string Path => _filePath;

        public string Name => System.IO.Path.GetFileName(_filePath);

        /// <summary>
        /// Reads the length from disk on each access, and FileInfo.Length throws
        /// FileNotFoundException if the file is gone.
        /// </summary>
        public long Size => new FileInfo(_filePath).Length;

        /// <summary>
        /// File.GetCreationTime gives a local time, which the implicit conversion turns into a
        /// DateTimeOffset carrying the local offset.
        /// </summary>
        public DateTimeOffset DateCreated => File.GetCreationTime(_filePath);

        public async Task<Stream> OpenStreamForReadAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            Stream result = null;
            // The token only stops the open if it is already cancelled before Task.Run starts the
            // delegate; an open that has begun is not interrupted.
            await Task.Run(() => result = new BufferedStream(File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)), cancellationToken)
                .ConfigureAwait(false);

            return result;
        }

        public async Task<Stream> OpenStreamForWriteAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            Stream result = null;
            // FileMode.Open fails on a missing file and does not truncate, so bytes past the newly
            // written length remain.
            await Task.Run(() => result = new BufferedStream(File.Open(_filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)), cancellationToken)
                .ConfigureAwait(false);

            return result;
        }

        public async Task DeleteAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            await Task.Run(() => File.Delete(_filePath), cancellationToken).ConfigureAwait(false);
        }

        public async Task RenameAsync(string desiredFileName, bool replaceExising = false, CancellationToken cancellationToken = new CancellationToken())
        {
            var directoryNamePath = System.IO.Path.GetDirectoryName(Path);
            var destination = System.IO.Path.Combine(directoryNamePath, desiredFileName);

            await Task.Run(() =>
            {
                // Renaming to the current name does nothing; e.g. Path /data/a.txt with
                // desiredFileName a.txt resolves both sides to /data/a.txt and returns.
                if (string.Equals(System.IO.Path.GetFullPath(System.IO.Path.Combine(directoryNamePath, Name)), System.IO.Path.GetFullPath(destination), StringComparison.Ordinal))
                {
                    return;
                }

                // Without replaceExising, File.Move throws IOException when the destination
                // already exists.
                if (replaceExising && File.Exists(destination))
                {
                    File.Delete(destination);
                }

                File.Move(System.IO.Path.Combine(directoryNamePath, Name), destination);

            }, cancellationToken).ConfigureAwait(false);
        }

        public async Task CopyAsync(IFolder folder, string fileName, bool replaceExisting = false, CancellationToken cancellationToken = new CancellationToken())
        {
            // The destination file must be created before the streams open, because its write
            // stream uses FileMode.Open.
            var destinationFile = await folder.CreateFileAsync(fileName, replaceExisting, cancellationToken).ConfigureAwait(false);

            using (var sourceStream = await OpenStreamForReadAsync(cancellationToken))
            using (var destinationStream = await destinationFile.OpenStreamForWriteAsync(cancellationToken).ConfigureAwait(false))
            {
                await sourceStream.CopyToAsync(destinationStream).ConfigureAwait(false);
            }
        }

        public async Task<bool> OpenFileAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            // Process.Start hands the path to the platform, and true is returned whenever the call
            // does not throw, whatever Start returns.
            await Task.Run(() => Diagnostics.Process.Start(_filePath), cancellationToken).ConfigureAwait(false);
            return true;
        }
    }
}

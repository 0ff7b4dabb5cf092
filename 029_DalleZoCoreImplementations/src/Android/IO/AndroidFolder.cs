/*
 * Wraps an existing directory behind IFolder and hands out AndroidFile and AndroidFolder objects
 * for paths combined with its full path. Blocking directory and file calls run through Task.Run.
 * Each Try method checks for existence first and returns null on a miss; otherwise it defers to
 * its Get counterpart, which throws when the entry is missing. CalculateSize walks the tree
 * synchronously through the recursive CalculateFolderSize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace DalleZo.Core.Implementations.Android.IO
{
    public class AndroidFolder : IFolder
    {
        private readonly DirectoryInfo _directoryInfo;

        public AndroidFolder(string path)
        {
            // Construction fails with FileNotFoundException for a missing directory, so each
            // instance starts out pointing at a directory that existed at that moment.
            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException();
            }

            _directoryInfo = new DirectoryInfo(path);
        }

        public string Name => _directoryInfo.Name;

        /// <summary>
        /// FullName is absolute, so every path built from Path is absolute even when the
        /// constructor was given a relative one.
        /// </summary>
        public string Path => _directoryInfo.FullName;

        public long CalculateSize()
        {
            return CalculateFolderSize(Path);
        }

        public async Task<IFile> CreateFileAsync(string fileName, bool replaceExisting = false, CancellationToken cancellationToken = new CancellationToken())
        {
            var path = System.IO.Path.Combine(Path, fileName);

            await Task.Run(() =>
            {
                // File.Create makes the file or truncates an existing one to zero bytes, and
                // disposing the stream releases the handle before the AndroidFile is handed back.
                using (var stream = File.Create(path))
                {
                    stream.Flush();
                }
            }, cancellationToken).ConfigureAwait(false);

            return new AndroidFile(path);
        }

        public async Task<IFile> TryGetFileAsync(string fileName, CancellationToken cancellationToken = new CancellationToken())
        {
            IFile result = null;

            var path = System.IO.Path.Combine(Path, fileName);
            // A missing file yields null instead of the exception GetFileAsync would throw.
            if (File.Exists(path))
            {
                result = await GetFileAsync(fileName, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<IFile> GetFileAsync(string fileName, CancellationToken cancellationToken = new CancellationToken())
        {
            var path = System.IO.Path.Combine(Path, fileName);

            await Task.Run(() =>
            {
                // Opening and closing the file at once confirms that it exists and can be opened;
                // otherwise FileStream throws FileNotFoundException.
                var fileStream = new FileStream(path, FileMode.Open);
                fileStream.Dispose();
            }, cancellationToken).ConfigureAwait(false);

            return new AndroidFile(path);
        }

        public async Task<IFile[]> GetFilesAsync(CancellationToken cancellationToken = new CancellationToken(), params string[] extensions)
        {
            var result = new List<IFile>();

            // A null or empty extensions list returns every file directly in the directory,
            // without going into subfolders.
            if (extensions == null || extensions.Length == 0)
            {
                await Task.Run(() => result.AddRange(Directory.GetFiles(_directoryInfo.FullName).Select(x => new AndroidFile(x))))
                    .ConfigureAwait(false);
            }
            else
            {
                foreach (var extension in extensions)
                {
                    var ext = extension;
                    // A leading dot is dropped, so ".txt" and "txt" both give the pattern "*.txt".
                    if (extension.StartsWith("."))
                    {
                        ext = extension.Substring(1);
                    }

                    // Each extension runs its own search and appends to result, so an extension
                    // listed twice yields its files twice.
                    await Task.Run(() => result.AddRange(Directory.GetFiles(_directoryInfo.FullName, $"*.{ext}").Select(x => new AndroidFile(x))))
                        .ConfigureAwait(false);
                }
            }

            return result.ToArray();
        }

        public async Task<IFolder> TryGetFolderAsync(string directoryName, CancellationToken cancellationToken = new CancellationToken())
        {
            IFolder result = null;
            var subDir = System.IO.Path.Combine(Path, directoryName);
            if (Directory.Exists(subDir))
            {
                result = await GetFolderAsync(directoryName, cancellationToken).ConfigureAwait(false);
            }
            return result;
        }

        public async Task<IFolder> GetFolderAsync(string directoryName, CancellationToken cancellationToken = new CancellationToken())
        {
            var path = System.IO.Path.Combine(Path, directoryName);
            var existsDirectory = false;
            await Task.Run(() => existsDirectory = Directory.Exists(path), cancellationToken).ConfigureAwait(false);
            if (!existsDirectory)
            {
                // Unlike TryGetFolderAsync, this method raises IOException for a missing
                // subfolder.
                throw new IOException($"Folder {Path} not exists");
            }

            return new AndroidFolder(path);
        }

        public async Task<IFolder[]> GetFoldersAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            var folders = new List<IFolder>();
            await Task.Run(() =>
            {
                var directories = Directory.GetDirectories(Path);
                foreach (var directory in directories)
                {
                    folders.Add(new AndroidFolder(directory));
                    // Cancellation is checked after each folder, and it throws
                    // OperationCanceledException and discards the folders gathered so far.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }, cancellationToken).ConfigureAwait(false);

            return folders.ToArray();
        }

        public async Task<IFolder> CreateFolderAsync(string directoryName, CancellationToken cancellationToken = new CancellationToken())
        {
            var path = System.IO.Path.Combine(Path, directoryName);

            // CreateDirectory also builds any missing parent directories and succeeds on an
            // existing directory, so a folder is returned either way.
            await Task.Run(() => Directory.CreateDirectory(path), cancellationToken).ConfigureAwait(false);

            return new AndroidFolder(path);
        }

        public async Task DeleteAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            // The true flag deletes all files and subfolders as well; without it, Directory.Delete
            // would throw on a non-empty directory.
            await Task.Run(() => Directory.Delete(Path, true), cancellationToken).ConfigureAwait(false);
        }

        private static long CalculateFolderSize(string path)
        {
            // Adds the byte lengths of the files directly in path to the recursive total of each
            // subfolder; e.g. a 100-byte file plus a subfolder holding a 50-byte file gives 150,
            // and an empty folder gives 0.
            return Directory.EnumerateFiles(path).Sum(x => new FileInfo(x).Length) +
                         Directory.EnumerateDirectories(path).Sum(x => CalculateFolderSize(x));
        }
    }
}

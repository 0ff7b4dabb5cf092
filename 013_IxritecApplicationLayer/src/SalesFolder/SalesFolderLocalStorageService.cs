/*
 * Stores sales folder documents on the device, one directory per document, and tells whether the
 * stored file is fresh from the UTC version stamp in its name. A download can be written to a
 * temporary file from GetTemporaryFileForSalesFolderDocumentSheetAsync.
 * SaveSalesFolderDocumentAsync then copies it into the document directory, deletes the temporary
 * file and removes every other file there, so one version remains. The root folder is looked up
 * once and cached for later calls. The cleanup methods delete the document directories whose names
 * are not in a keep set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    /// <summary>
    /// Keeps each sales folder document in its own directory, named by the document internal id,
    /// under the session's sales folder folder or, without one, a "SalesFolder" subfolder of the
    /// working folder. File names carry the UTC time of the version they hold.
    /// </summary>
    internal class SalesFolderLocalStorageService : ISalesFolderLocalStorageService
    {
        private const string SalesFolderRootFolderName = "SalesFolder";
        /// <summary>
        /// Year down to seconds with no separators, so equal instants give equal text.
        /// </summary>
        private const string VersionTimeFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// Set by the first GetRootFolderAsync call and reused afterwards, so later changes to the
        /// session folders are not seen by this instance.
        /// </summary>
        private IFolder _rootFolder;

        public async Task<bool> IsSalesFolderDocumentFreshAsync(string assembledFileName, DateTime dateTimeOfNewestVersion, IFolder folder, CancellationToken cancellationToken = default)
        {
            var file = await folder.TryGetFileAsync(assembledFileName, cancellationToken);
            // The stamp gets a trailing underscore, so it must be a whole part of the name: either
            // at its start or right after another underscore. ToUniversalTime treats a time of
            // unspecified kind as local.
            var newestVersion = dateTimeOfNewestVersion.ToUniversalTime().ToString(VersionTimeFormat, CultureInfo.InvariantCulture) + "_";
            // The file must exist and its name must carry the stamp, so a file named for an older
            // version fails.
            return file != null && (assembledFileName.StartsWith(newestVersion) || assembledFileName.Contains("_" + newestVersion));
        }

        /// <summary>
        /// With a null name, any stored file of the directory is returned.
        /// </summary>
        public async Task<IFile> GetSalesFolderDocumentAsync(string assembledFileName, IFolder folder, CancellationToken cancellationToken = default)
        {
            if (assembledFileName == null)
            {
                // Takes the first file the folder lists, in no set order; after
                // SaveSalesFolderDocumentAsync a directory holds a single file.
                return (await folder.GetFilesAsync(cancellationToken)).FirstOrDefault();
            }

            return await folder.TryGetFileAsync(assembledFileName, cancellationToken);
        }

        /// <summary>
        /// Older versions in the directory are deleted once the new one is stored.
        /// </summary>
        public async Task<IFile> SaveSalesFolderDocumentAsync(string assembledFileName, IFile factSheetTemporaryFile, IFolder folder, CancellationToken cancellationToken = default)
        {
            // Overwrite is on, so saving the same name again replaces the file. The temporary file
            // is deleted only after the copy returns.
            await factSheetTemporaryFile.CopyAsync(folder, assembledFileName, true, cancellationToken);
            await factSheetTemporaryFile.DeleteAsync(cancellationToken);
            // Every file with another name is deleted, so only the version just saved remains.
            foreach (var oldFile in (await folder.GetFilesAsync(cancellationToken)).Where(x => x.Name != assembledFileName))
            {
                await oldFile.DeleteAsync(cancellationToken);
            }

            // Read back from the directory, because the temporary file passed in is gone by now.
            return await folder.GetFileAsync(assembledFileName, cancellationToken);
        }

        public async Task<IFile> GetTemporaryFileForSalesFolderDocumentSheetAsync(string assembledFileName, CancellationToken cancellationToken = default)
        {
            return await ApplicationSessionContext.Instance.TempFolder.CreateFileAsync(assembledFileName, true, cancellationToken);
        }

        public async Task<IFile> CopyToTempFolderAsync(IFile salesFolderDocumentFile, CancellationToken cancellationToken = default)
        {
            var tempFolder = ApplicationSessionContext.Instance.TempFolder;
            // The temp copy keeps the file's name and replaces a temp file of the same name.
            await salesFolderDocumentFile.CopyAsync(tempFolder, salesFolderDocumentFile.Name, true, cancellationToken);
            return await tempFolder.GetFileAsync(salesFolderDocumentFile.Name, cancellationToken);
        }

        public async Task<IFolder> GetSalesFolderDocumentDirectoryAsync(string salesFolderDocumentId, CancellationToken cancellationToken = default)
        {
            var rootFolder = await GetRootFolderAsync(cancellationToken);
            // Creates the directory when it is missing; ExistSalesFolderDocumentDirectoryAsync
            // checks without creating one.
            return await rootFolder.TryGetFolderAsync(salesFolderDocumentId, cancellationToken) ??
                   await rootFolder.CreateFolderAsync(salesFolderDocumentId, cancellationToken);
        }

        public async Task<bool> ExistSalesFolderDocumentDirectoryAsync(string salesFolderDocumentId, CancellationToken cancellationToken = default)
        {
            var rootFolder = await GetRootFolderAsync(cancellationToken);
            return await rootFolder.TryGetFolderAsync(salesFolderDocumentId, cancellationToken) != null;
        }

        public async Task RemoveAllDocumentsAsync(CancellationToken cancellationToken = default)
        {
            // An empty keep set means every document directory under the root is deleted.
            await RemoveDocumentDirectoriesAsync(new HashSet<string>(), cancellationToken);
        }

        public async Task RemoveNotExistDocumentsAsync(IEnumerable<SalesFolderDocument> documents, CancellationToken cancellationToken = default)
        {
            // Ids are formatted with the invariant culture. A directory is kept only when its name
            // equals one of these strings exactly.
            var existingDocuments = new HashSet<string>(documents.Select(x => x.SalesFolderDocumentInternalId.ToString(CultureInfo.InvariantCulture)));
            await RemoveDocumentDirectoriesAsync(existingDocuments, cancellationToken);
        }

        /// <summary>
        /// The newest stored file of the directory, whatever version it holds.
        /// </summary>
        public async Task<IFile> GetOldSalesFolderDocumentAsync(IFolder salesDocumentFolder, CancellationToken cancellationToken)
        {
            // Newest by creation time first; null when the directory holds no file.
            return (await salesDocumentFolder.GetFilesAsync(cancellationToken)).OrderByDescending(x => x.DateCreated).FirstOrDefault();
        }

        private async Task RemoveDocumentDirectoriesAsync(HashSet<string> documentsToKeep, CancellationToken cancellationToken)
        {
            var rootFolder = await GetRootFolderAsync(cancellationToken);
            foreach (var documentFolder in await rootFolder.GetFoldersAsync(cancellationToken))
            {
                // The set uses the default string comparer, so matching is ordinal and
                // case-sensitive.
                if (!documentsToKeep.Contains(documentFolder.Name))
                {
                    await documentFolder.DeleteAsync(cancellationToken);
                }
            }
        }

        private async Task<IFolder> GetRootFolderAsync(CancellationToken cancellationToken)
        {
            if (_rootFolder == null)
            {
                // The session's sales folder folder is used when set; otherwise a "SalesFolder"
                // folder is created under the working folder.
                _rootFolder = ApplicationSessionContext.Instance.SalesFolderFolder ??
                              await ApplicationSessionContext.Instance.WorkingFolder.CreateFolderAsync(SalesFolderRootFolderName, cancellationToken);
            }

            return _rootFolder;
        }
    }
}

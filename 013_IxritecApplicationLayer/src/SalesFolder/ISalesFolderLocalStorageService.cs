/*
 * Contract for storing sales folder documents on the device. It checks freshness against a
 * newest-version time, reads and saves document files, makes temporary copies, looks up
 * per-document directories by id, and removes documents in bulk. Files and folders go through the
 * IFile and IFolder abstractions. An IFile from the temporary-file method therefore fits the file
 * parameter of the save method and of the remote download contract.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    interface ISalesFolderLocalStorageService
    {
        Task<bool> IsSalesFolderDocumentFreshAsync(string assembledFileName, DateTime dateTimeOfNewestVersion, IFolder folder, CancellationToken cancellationToken = default);
        Task<IFile> GetSalesFolderDocumentAsync(string assembledFileName, IFolder folder, CancellationToken cancellationToken = default);
        Task<IFile> SaveSalesFolderDocumentAsync(string assembledFileName, IFile factSheetTemporaryFile, IFolder folder, CancellationToken cancellationToken = default);
        Task<IFile> GetTemporaryFileForSalesFolderDocumentSheetAsync(string assembledFileName, CancellationToken cancellationToken = default);
        Task<IFile> CopyToTempFolderAsync(IFile salesFolderDocumentFile, CancellationToken cancellationToken = default);
        Task<IFolder> GetSalesFolderDocumentDirectoryAsync(string salesFolderDocumentId, CancellationToken cancellationToken = default);
        Task<bool> ExistSalesFolderDocumentDirectoryAsync(string salesFolderDocumentId, CancellationToken cancellationToken = default);

        Task RemoveAllDocumentsAsync(CancellationToken cancellationToken = default);
        Task RemoveNotExistDocumentsAsync(IEnumerable<SalesFolderDocument> documents, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike every other member here, this method's cancellation token has no default value
        /// and must be passed.
        /// </summary>
        Task<IFile> GetOldSalesFolderDocumentAsync(IFolder salesDocumentFolder, CancellationToken cancellationToken);
    }
}

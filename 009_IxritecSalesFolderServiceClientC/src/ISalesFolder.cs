/*
 * Public surface for moving one named file to and from a sales folder: download, upload and
 * delete, with cancellation and progress events for transfers.
 */
using System;

namespace Ixritec.SalesFolderService.Client.Core
{
    public interface ISalesFolder
    {
        event EventHandler<SalesFolderProgressChangedEventArgs> ProgressOfUploadChanged;
        event EventHandler<SalesFolderProgressChangedEventArgs> ProgressOfDownloadChanged;

        bool Download(SalesFolderParams salesFolderParams);
        void CancelDownlad();
        bool Upload(SalesFolderParams salesFolderParams);
        void CancelUpload();
        bool Delete(SalesFolderParams salesFolderParams);
    }
}

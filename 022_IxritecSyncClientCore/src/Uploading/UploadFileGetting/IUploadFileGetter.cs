/*
 * Contract listing the upload files found in a folder.
 */
using System.Collections.Generic;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.Sync.Client.Core.Uploading.UploadFileGetting
{
    public interface IUploadFileGetter
    {
        IEnumerable<IUploadFile> Get(IFolder uploadFileFolder);
    }
}

/*
 * Lists a folder's .zip upload packages in numeric order. Any file that fails the GZip header
 * check is deleted, with a notice logged before and after. As a result, every call, including
 * package numbering, also removes corrupt packages.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.Logging;

namespace Ixritec.Sync.Client.Core.Uploading.UploadFileGetting
{
	public class UploadFileGetter : IUploadFileGetter
	{
		public IEnumerable<IUploadFile> Get(IFolder uploadFileFolder)
		{
			var uploadFiles = uploadFileFolder.GetFilesAsync(CancellationToken.None, ".zip").Result;
			var result = new List<IFile>();
			foreach (var uploadFile in uploadFiles)
			{
				if (CompressionRepository.IsGZipHeader(uploadFile))
				{
					result.Add(uploadFile);
				}
				else
				{
                    ClientLogger.LogNotice("Upload package {0} is corrupted.", uploadFile.Name);
                    uploadFile.DeleteAsync(CancellationToken.None).Wait();
                    ClientLogger.LogNotice("Corrupted upload package {0} is removed.", uploadFile.Name);
                }
			}
			return result
				.OrderBy(x => Compare(x.Name))
				.Select(x => new UploadFile(x))
				.ToList();
		}

		/// <summary>
		/// The sort key is the number before the first underscore, so "10_…" follows "9_…". A
		/// non-numeric prefix makes int.Parse throw.
		/// </summary>
		private int Compare(string fileName)
		{
			var fileNameParts = fileName.Split('_');
			return int.Parse(fileNameParts[0]);
		}
	}
}

/*
 * Creates the next upload package, named so that it sorts after those already in the packages
 * folder. The file itself is placed in the temporary folder. The name joins number, sync mode,
 * local time stamp and package id with underscores and ends in .zip.
 */
using System;
using System.Linq;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.Uploading.UploadFileGetting;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Compression;

namespace Ixritec.Sync.Client.Core.Uploading.PackageCreating
{
	public class UploadPackageFactory : IUploadPackageFactory
	{
		public const string FileNamePattern = "{0}{1}{2}{3}{4}{5}{6}{7}";

		private readonly IUploadFileGetter uploadFileGetter;
		private readonly ICompressionStream compressionStream;

		public UploadPackageFactory(IUploadFileGetter uploadFileGetter, ICompressionStream compressionStream)
		{
			this.uploadFileGetter = uploadFileGetter;
			this.compressionStream = compressionStream;
		}

		public IUploadPackage Create(IFolder uploadPackagesFolder, IFolder tempFolder, SyncMode syncMode, Guid packageId)
		{
			var packageNumber = GetPackageNumber(uploadPackagesFolder);
			var fileName = string.Format(FileNamePattern, packageNumber, '_', syncMode, '_', DateTime.Now.ToString("yyyyMMddHHmmss"), '_', packageId, ".zip");
			return new UploadPackage(tempFolder, fileName, compressionStream);
		}

		private int GetPackageNumber(IFolder uploadPackagesFolder)
		{
			var result = 1;
			var uploadPackageFiles = uploadFileGetter.Get(uploadPackagesFolder);
			var lastUploadPackageFile = uploadPackageFiles.LastOrDefault();
			if (lastUploadPackageFile != null)
			{
				// The getter returns files sorted by leading number, so the last one is the
				// highest. After "7_…" the next number is 8, and an empty folder gives 1.
				result = int.Parse(lastUploadPackageFile.Name.Split('_')[0]) + 1;
			}
			return result;
		}
	}
}

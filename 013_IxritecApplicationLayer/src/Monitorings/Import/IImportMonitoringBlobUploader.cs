using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings.Data;
using DalleZo.StorageManager.Contract;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
	/// <summary>
	/// The optional callback runs per blob, once that blob has uploaded. When it is null, nothing
	/// runs after the upload.
	/// </summary>
	internal interface IImportMonitoringBlobUploader
	{
		// if actions need to occur after blob is uploaded (e. g. update in database like IsUploaded) use actionAfterBlobUpload method
		Task UploadAsync<T>(List<T> importBlobs,
			Guid userSessionId,
			CancellationToken cancellationToken,
			Func<T, Task> actionAfterBlobUpload = null)
			where T : IMonitoringImportBlob;
		/// <summary>
		/// The container data is tied to the user session passed in.
		/// </summary>
		Task<StorageConnectionResult> GetImportPhotoContainerDataAsync(Guid userSessionId,
			CancellationToken cancellationToken);
	}
}

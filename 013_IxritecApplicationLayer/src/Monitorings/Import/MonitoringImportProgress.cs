/*
 * Summarizes import progress by counting photos per status in the given array. TotalPhotos counts
 * photos in any status, so the three status counts need not add up to it.
 */
using System.Linq;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
	internal class MonitoringImportProgress
	{
		internal MonitoringImportProgress(EditableMonitoringImportPhoto[] photos)
		{
			UploadedPhotos = photos.Count(x => x.Status == ImportPhotoStatus.Uploaded);
			AnalyzedPhotos = photos.Count(x => x.Status == ImportPhotoStatus.Analyzed);
			ImportedPhotos = photos.Count(x => x.Status == ImportPhotoStatus.Imported);
			TotalPhotos = photos.Length;
		}

		internal int UploadedPhotos { get; set; }
		internal int AnalyzedPhotos { get; set; }
		internal int ImportedPhotos { get; set; }
		internal int TotalPhotos { get; set; }
	}
}

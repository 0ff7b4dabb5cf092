/*
 * A public event payload that copies the four photo counts from an internal progress object when
 * it is built. Later changes to that object do not reach it, and its setters are private.
 */
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
	public class MonitoringImportStatusChangedEventArgs
	{
		internal MonitoringImportStatusChangedEventArgs(MonitoringImportProgress progress)
		{
			UploadedPhotos = progress.UploadedPhotos;
			AnalyzedPhotos = progress.AnalyzedPhotos;
			ImportedPhotos = progress.ImportedPhotos;
			TotalPhotos = progress.TotalPhotos;
		}

		public int UploadedPhotos { get; private set; }
		public int AnalyzedPhotos { get; private set; }
		public int ImportedPhotos { get; private set; }
		public int TotalPhotos { get; private set; }
	}
}

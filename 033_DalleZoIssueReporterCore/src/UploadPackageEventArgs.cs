/*
 * Data for the Uploaded event: the package file name and the timestamp parsed from its leading,
 * underscore-separated segment.
 */
namespace DalleZo.IssueReporter.Core
{
	using System;

	public class UploadPackageEventArgs :
		EventArgs
	{
		internal UploadPackageEventArgs(
			DateTime packageCreateDateTime,
			string packageFileName)
		{
			this.PackageCreateDateTime = packageCreateDateTime;
			this.PackageFileName = packageFileName;
		}

		public DateTime PackageCreateDateTime { get; private set; }

		public string PackageFileName { get; set; }
	}
}

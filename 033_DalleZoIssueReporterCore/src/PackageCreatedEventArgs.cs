/*
 * Event data for a package moved into the upload queue; PackageSize is read once, in the
 * constructor.
 */
namespace DalleZo.IssueReporter.Core
{
	using System;
	using DalleZo.Core.Interfaces.IO;

	public class PackageCreatedEventArgs : EventArgs
	{
		internal PackageCreatedEventArgs(IFile packageFile)
		{
			this.PackageSize = packageFile.Size;

			this.PackageFile = packageFile;
		}

		public long PackageSize { get; private set; }

		public IFile PackageFile { get; set; }
	}
}

namespace DalleZo.IssueReporter.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Threading.Tasks;
	using DalleZo.Core.Interfaces.IO;

	/// <summary>
	/// The files and folders packed into an issue report and the values its name is made of.
	/// </summary>
	public class PackageData
	{
		public IEnumerable<IFile> Files { get; set; }

		public IEnumerable<IFolder> Folders { get; set; }

		public string Identifier { get; set; }

		public string Platform { get; set; }

		public string UserLoginName { get; set; }

		/// <summary>
		/// The name starts with the creation time (yyyyMMddHHmm) and an underscore, which
		/// IssueReporter reads back as the package's creation date.
		/// </summary>
		public string CreatePackageName()
		{
			return string.Join("_", DateTime.Now.ToString(Constants.DateTimeFormat, CultureInfo.InvariantCulture), UserLoginName, Platform, Identifier);
		}

		/// <summary>
		/// Size of the files and folders before packing.
		/// </summary>
		public Task<long> CalculatePackageSizeAsync()
		{
			return Task.Run(() => Files.Sum(x => x.Size) + Folders.Sum(x => x.CalculateSize()));
		}
	}
}

/*
 * Holds a downloadable file's id, update marker and name, and converts between them and the
 * combined form id_updated_name, where FullNameWithoutId drops the leading id.
 */
using System;

namespace Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting
{
	public class DownloadFileInfo
	{
		private const string Separator = "_";
		private string fullName;
		private string fullNameWithoutId;
		private int id;
		private string updated;
		private string name;

		public DownloadFileInfo(int id, string updated, string name)
		{
			this.id = id;
			this.updated = updated;
			this.name = name;

			FillFullNameAndFullNameWithoutId();
		}

		public DownloadFileInfo(string fullName)
		{
			this.fullName = fullName;

			FillIdAndUpdatedAndName();
		}

		public string FullFileName
		{
			get { return fullName; }
		}

		public string FullNameWithoutId
		{
			get { return fullNameWithoutId; }
		}

		public int Id
		{
			get { return id; }
		}

		public string Updated
		{
			get { return updated; }
		}

		public string Name
		{
			get { return name; }
		}

		private void FillFullNameAndFullNameWithoutId()
		{
			fullName = id + Separator + updated + Separator + name;
			fullNameWithoutId = updated + Separator + name;
		}

		private void FillIdAndUpdatedAndName()
		{
			// Only the first two underscores split fields and the rest is rejoined, so
			// 42_v7_my_report.pdf gives id 42, updated v7 and name my_report.pdf.
			string[] fileNameSubstrings = fullName.Split(Separator[0]);

			// Fewer than three parts throws here, and a non-numeric first part makes Int32.Parse
			// throw.
			if (fileNameSubstrings.Length < 3)
			{
				throw new Exception("Invalid DownloadFileInfo full name.");
			}

			id = Int32.Parse(fileNameSubstrings[0]);
			updated = fileNameSubstrings[1];
			name = string.Join(Separator, fileNameSubstrings, 2, fileNameSubstrings.Length - 2);

			fullNameWithoutId = updated + Separator + name;
		}
	}
}

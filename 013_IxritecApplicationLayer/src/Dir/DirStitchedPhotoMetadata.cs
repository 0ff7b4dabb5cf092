using System;

namespace Ixritec.ApplicationLayer.Dir
{
	/// <summary>
	/// Метаданные у фотографии сшитого отчета.
	/// </summary>
	internal class DirStitchedPhotoMetadata
	{
		/// <summary>
		/// Путь до файла фотографии
		/// </summary>
		public string UploadFilePath { get; set; }

		/// <summary>
		/// Айди у фотографии
		/// </summary>
		public Guid PhotoId { get; set; }
	}
}

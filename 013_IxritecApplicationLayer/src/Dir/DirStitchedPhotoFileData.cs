using System;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Dir
{
	/// <summary>
	/// Класс с данными фотографии сшитого отчета
	/// </summary>
	internal class DirStitchedPhotoFileData
	{
		/// <summary>
		/// Конструктор <see cref="DirStitchedPhotoFileData"/>
		/// </summary>
		internal DirStitchedPhotoFileData(Guid id, IFile photoFile)
		{
			// Values are stored without checks, so an empty Guid or a null file passes through;
			// private setters keep both fixed after construction.
			Id = id;
			PhotoFile = photoFile;
		}
		/// <summary>
		/// Айди у фотографии
		/// </summary>
		internal Guid Id { get; private set; }
		/// <summary>
		/// Фотография сшитого отчета
		/// </summary>
		internal IFile PhotoFile { get; private set; }
	}
}

/*
 * Holds one imported monitoring photo's id, file name, status and status timestamp, and decides
 * whether it may be edited or deleted. Status changes go through ChangeStatus, which raises
 * StatusChanged only when the value actually differs. File contents, analyzed results and the
 * processing flag come from the shared MonitoringImportPhotoRepository instance rather than being
 * stored on the object.
 */
using System;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    /// <summary>
    /// Фото подллежащие редактированию
    /// </summary>
    public class EditableMonitoringImportPhoto : IMonitoringImportBlob
    {
        internal EditableMonitoringImportPhoto(Guid photoId, DateTime? statusChangedAt, ImportPhotoStatus status, string fileName, string analyzedResultFileName)
        {
            PhotoId = photoId;
            StatusChangedAt = statusChangedAt;
            Status = status;
            FileName = fileName;
            // InitStatus keeps the status given at construction; ChangeStatus never updates it.
            InitStatus = status;
            AnalyzedResultFileName = analyzedResultFileName;
        }

        /// <summary>
        /// Изменен статус фото
        /// </summary>
        public event EventHandler StatusChanged;

        public Guid PhotoId { get; }

        /// <summary>
        /// Время последнего изменения статуса фотографии.
        /// </summary>
        public DateTime? StatusChangedAt { get; internal set; }

        /// <summary>
        /// Статус фотографии.
        /// </summary>
        public ImportPhotoStatus Status { get; private set; }

        /// <summary>
        /// Имя файла.
        /// </summary>
        public string FileName { get; internal set; }
        /// <summary>
        /// Asked of the repository on every read, so the result can change between two calls.
        /// </summary>
        public bool IsProcessing => MonitoringImportPhotoRepository.Instance.IsPhotoProcessing(this);

        internal string AnalyzedResultFileName { get; set; }
        internal ImportPhotoStatus InitStatus { get; set; }

        /// <summary>
        /// Доступно ли для редактирования
        /// </summary>
        /// <returns></returns>
        public bool CanEdit()
        {
            // Imported and Saved photos are locked, and so is a photo the repository reports as
            // processing, whatever its status.
            return Status != ImportPhotoStatus.Imported && Status != ImportPhotoStatus.Saved && !IsProcessing;
        }

        /// <summary>
        /// Можно ли удалить фотографию
        /// </summary>
        /// <returns></returns>
        public bool CanDelete()
        {
            // Uses exactly the same condition as CanEdit.
            return Status != ImportPhotoStatus.Imported && Status != ImportPhotoStatus.Saved && !IsProcessing;
        }

        /// <summary>
        /// Получить файл фотографии.
        /// </summary>
        public async Task<IFile> GetFileAsync()
        {
            return await MonitoringImportPhotoRepository.Instance.GetFileAsync(FileName);
        }

        internal void ChangeStatus(ImportPhotoStatus newStatus)
        {
            // Passing the current status does nothing and raises no event. StatusChangedAt is not
            // updated here.
            if (newStatus != Status)
            {
                Status = newStatus;
                OnStatusChanged();
            }
        }

        internal async Task<string> GetAnalyzedResultAsync()
        {
            // Looked up by PhotoId, not by AnalyzedResultFileName.
            return await MonitoringImportPhotoRepository.Instance.GetAnalyzedResultAsync(PhotoId);
        }

        /// <summary>
        /// The null-conditional call means raising the event with no subscribers does nothing.
        /// </summary>
        protected virtual void OnStatusChanged() => StatusChanged?.Invoke(this, EventArgs.Empty);
    }
}

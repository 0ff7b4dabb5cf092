/*
 * Holds one horizontal row of a scene's photo grid at a fixed AxisY and manages adding, restoring
 * and removing its photos. Each new photo is written to DigitalMerchandizingDataStorage before it
 * joins the in-memory list, keyed by the answer's internal id when set, otherwise its temporary
 * id. Permission checks delegate the grid-shape rules to the owning scene, so a row's limits
 * depend on its neighbours. Photos can be removed only from the end of a row.
 */
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StandardizedPhoto = Ixritec.ApplicationLayer.Core.StandardizedPhoto;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class EditableMonitoringSceneRow
    {
        private readonly EditableMonitoringScene _scene;
        private readonly List<EditableMonitoringScenePhoto> _photos;
        private readonly EditableMonitoringAnswer _monitoringAnswer;
        private readonly EditableMonitoringSceneType _sceneType;

        internal EditableMonitoringSceneRow(int axisY, EditableMonitoringScene scene, EditableMonitoringSceneType sceneType, EditableMonitoringAnswer monitoringAnswer)
        {
            AxisY = axisY;
            _scene = scene;
            _photos = new List<EditableMonitoringScenePhoto>();
            _monitoringAnswer = monitoringAnswer;
            _sceneType = sceneType;
        }

        public bool CanRemove
        {
            // The row must be empty and last in the scene; together these keep rows removable only
            // from the bottom and never while they hold photos.
            get { return _photos.Count == 0 && _scene.CanRemoveRow(this); }
        }

        public bool CanAddScenePhoto
        {
            get
            {
                return _scene.CanAddScenePhoto(this);
            }
        }

        public int PhotosCount
        {
            get { return _photos.Count; }
        }

        internal EditableMonitoringAnswer MonitoringAnswer
        {
            get { return _monitoringAnswer; }
        }

        /// <summary>
        /// Reading this may make the scene create its Id if it has none yet.
        /// </summary>
        internal Guid SceneId
        {
            get { return _scene.Id; }
        }

        internal int MonitoringSceneTypeInternalId
        {
            get { return _sceneType.MonitoringSceneTypeInternalId; }
        }

        public int AxisY { get; private set; }

        public CollectionPresenter<EditableMonitoringScenePhoto> GetScenePhotos()
        {
            return new CollectionPresenter<EditableMonitoringScenePhoto>(_photos);
        }

        public async Task<EditableMonitoringScenePhoto> AddScenePhotoAsync(StandardizedPhoto photo, PhotoOrientation photoOrientation, int? axisX = null, bool isCropped = false)
        {
            // The orientation must be specified and must match the first photo anywhere in the
            // scene, if there is one.
            if (photoOrientation == PhotoOrientation.NotSpecified)
            {
                throw new ArgumentException("Photo has to be taken in specified orientation.");
            }

            var allowedOrientation = _scene.AllowedNewPhotoOrientation;
            if (allowedOrientation != PhotoOrientation.NotSpecified && allowedOrientation != photoOrientation)
            {
                throw new InvalidOperationException("All photos have to be taken in the same orientation.");
            }

            byte[] thumbnailBytes;
            thumbnailBytes = await photo.GetPhotoDataAsync(StandardizedPhotoResizingType.DirThumbnail);
            byte[] photoBytes = await photo.GetPhotoDataAsync(StandardizedPhotoResizingType.DirDimension);

            // Without axisX, X is one past the current count; for example, a row with 2 photos
            // gives X = 3. The photo's new Guid becomes its storage key.
            var newPhoto = new EditableMonitoringScenePhoto(AxisY, axisX ?? _photos.Count + 1, this, photoOrientation, isCropped);
            PhotoStorageData photoData;
            // Uses the internal answer id when set, otherwise the temporary id; ClearAllDataAsync
            // and RemovePhotoAsync make the same choice when deleting.
            if (_monitoringAnswer.MonitoringAnswerInternalId != null)
            {
                photoData =
                    await
                    DigitalMerchandizingDataStorage.Instance.AddPhotoAsync(_monitoringAnswer.MonitoringAnswerInternalId.Value, _scene.Id, _sceneType.MonitoringSceneTypeInternalId
                        , newPhoto.Id.ToString(), newPhoto.AxisX, newPhoto.AxisY, newPhoto.PhotoOrientation, photoBytes, thumbnailBytes, isCropped);
            }
            else
            {
                photoData =
                    await
                    DigitalMerchandizingDataStorage.Instance.AddPhotoAsync(_monitoringAnswer.TemporaryAnswerInternalId, _scene.Id, _sceneType.MonitoringSceneTypeInternalId
                        , newPhoto.Id.ToString(), newPhoto.AxisX, newPhoto.AxisY, newPhoto.PhotoOrientation, photoBytes, thumbnailBytes, isCropped);
            }

            // The photo joins the row only after storage returns its files; if storage throws, the
            // row is unchanged.
            newPhoto.Photo = photoData.Photo;
            newPhoto.Thumbnail = photoData.Thumbnail;
            _photos.Add(newPhoto);
            return newPhoto;
        }

        /// <summary>
        /// Replaces the row's photos with the stored image records, in list order, loading each
        /// full photo and thumbnail by image id.
        /// </summary>
        internal async Task InitPhotosFromStorageAsync(List<ImageData> imageDataList)
        {
            _photos.Clear();
            foreach (var imageData in imageDataList)
            {
                
                var photo =
                    await DigitalMerchandizingDataStorage.Instance.GetPhotoAsync(imageData.Id.ToString());
                var thumbnail =
                    await DigitalMerchandizingDataStorage.Instance.GetThumbnailAsync(imageData.Id.ToString());

                var newPhoto = new EditableMonitoringScenePhoto(imageData, photo, thumbnail, this);
                _photos.Add(newPhoto);
            }
        }

        public async Task RemovePhotoAsync(EditableMonitoringScenePhoto scenePhoto)
        {
            // CanRemove holds only for the row's last photo when the scene allows the row to
            // shrink.
            if (!scenePhoto.CanRemove)
            {
                throw new InvalidOperationException("Unable to remove scene photo");                
            }
            if (_monitoringAnswer.MonitoringAnswerInternalId != null)
            {
                await
                    DigitalMerchandizingDataStorage.Instance.RemovePhotoAsync(
                        _monitoringAnswer.MonitoringAnswerInternalId.Value, _scene.Id, scenePhoto.Id.ToString());
            }
            else
            {
                await
                    DigitalMerchandizingDataStorage.Instance.RemovePhotoAsync(
                        _monitoringAnswer.TemporaryAnswerInternalId, _scene.Id, scenePhoto.Id.ToString());
            }
            // Removed from the list only after the storage delete succeeds; if that call throws,
            // the photo stays in the row.
            _photos.Remove(scenePhoto);
        }

        internal PhotoOrientation GetAllowedChangePhotoOrientation()
        {
            return _scene.AllowedChangePhotoOrientation;
        }

        /// <summary>
        /// The photo must be the last one in this row, and the scene must allow the row to lose a
        /// photo; a photo in the middle of a row can never be removed.
        /// </summary>
        internal bool CanRemovePhoto(EditableMonitoringScenePhoto photo)
        {
            return photo.Equals(_photos.Last()) && _scene.CanRemoveLastPhoto(this);
        }
    }
}

/*
 * Represents one photo cell of a scene row, at position AxisX and AxisY, together with its stored
 * full-size and thumbnail files. A photo is created either fresh, with a new Guid that the row
 * then uses to store it, or from stored ImageData when a scene is restored. Removal permission and
 * the allowed orientation come from the owning row, which asks the scene. ChangePhotoAsync
 * replaces the stored images and metadata under the same Id.
 */
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Monitorings.Data;
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class EditableMonitoringScenePhoto
    {
        private readonly EditableMonitoringSceneRow _row;

        /// <summary>
        /// Id is created here and becomes the storage key; Photo and Thumbnail stay null until the
        /// row sets them after storing.
        /// </summary>
        internal EditableMonitoringScenePhoto(int axisY, int axisX, EditableMonitoringSceneRow row, PhotoOrientation photoOrientation, bool isCropped)
        {
          

            AxisY = axisY;
            AxisX = axisX;
            _row = row;
            Id = Guid.NewGuid();
            PhotoOrientation = photoOrientation;
            IsCropped = isCropped;
        }

        internal EditableMonitoringScenePhoto(ImageData imageData, IFile photo, IFile thumbnail, EditableMonitoringSceneRow row)
        {
            AxisY = imageData.Y;
            AxisX = imageData.X;
            _row = row;
            Id = imageData.Id;
            PhotoOrientation = imageData.Orientation;
            Photo = photo;
            Thumbnail = thumbnail;
            IsCropped = imageData.IsCropped;
        }

        public IFile Thumbnail { get; internal set; }
        public IFile Photo { get; internal set; }
        public int AxisX { get; }
        public int AxisY { get; }
        public bool IsCropped { get; private set; }
        
        /// <summary>
        /// True only for the last photo of its row, and only when the scene allows that row to
        /// shrink.
        /// </summary>
        public bool CanRemove
        {
            get { return _row.CanRemovePhoto(this); }
        }

        internal Guid Id { get; }
        internal PhotoOrientation PhotoOrientation { get; private set; }

        public async Task ChangePhotoAsync(StandardizedPhoto photo, PhotoOrientation photoOrientation, bool isCropped = false)
        {
            if (photoOrientation == PhotoOrientation.NotSpecified)
            {
                throw new ArgumentException("Photo has to be taken in specified orientation.");
            }

            // Uses the change rule: the only photo in the scene may switch orientation, while any
            // other photo must match the first one.
            var allowedOrientation = _row.GetAllowedChangePhotoOrientation();
            if (allowedOrientation != PhotoOrientation.NotSpecified && allowedOrientation != photoOrientation)
            {
                throw new InvalidOperationException("All photos have to be taken in the same orientation.");
            }

            byte[] thumbnailBytes;            
            // Two renderings are stored: a thumbnail and a full image at the size set by
            // DirDimension.
            thumbnailBytes =await photo.GetPhotoDataAsync(StandardizedPhotoResizingType.DirThumbnail);
            byte[] photoBytes = await photo.GetPhotoDataAsync(StandardizedPhotoResizingType.DirDimension);

            var photoData =
                await
                DigitalMerchandizingDataStorage.Instance.ChangeImagesAsync( 
                    Id.ToString(), photoBytes, thumbnailBytes);

            // The answer key is the internal answer id when set, otherwise the temporary id, as a
            // string.
            var answerId = _row.MonitoringAnswer.MonitoringAnswerInternalId != null ? _row.MonitoringAnswer.MonitoringAnswerInternalId.ToString() : _row.MonitoringAnswer.TemporaryAnswerInternalId.ToString();

            await DigitalMerchandizingDataStorage.Instance.ChangePhotoAsync(answerId, _row.SceneId, _row.MonitoringSceneTypeInternalId, Id.ToString(), photoOrientation, isCropped);

            // Properties are updated only after both storage calls succeed, so a failure leaves
            // the photo's state unchanged.
            Photo = photoData.Photo;
            Thumbnail = photoData.Thumbnail;
            IsCropped = isCropped;
            PhotoOrientation = photoOrientation;
        }
    }
}

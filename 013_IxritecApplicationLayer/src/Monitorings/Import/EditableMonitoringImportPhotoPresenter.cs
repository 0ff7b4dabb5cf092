/*
 * Manages the photo list of one monitoring answer, sending every create, change, delete, import,
 * save and fragment call to the singleton MonitoringImportPhotoRepository. Its own in-memory list
 * is kept in step with the repository on creates and deletes. Edits and deletes are first checked
 * against the photo's own CanEdit or CanDelete rules. Import passes the repository a copy of the
 * list and a new cancellation token, which Cancel later signals. Fragment lookups return false or
 * null at once for questions that cannot contain a photo fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    public class EditableMonitoringImportPhotoPresenter
    {
        private readonly EditableMonitoringAnswer _answer;
        private readonly List<EditableMonitoringImportPhoto> _photos;
        private CancellationTokenSource _cancellatioToken;

        internal EditableMonitoringImportPhotoPresenter(EditableMonitoringAnswer answer, List<EditableMonitoringImportPhoto> photos)
        {
            _answer = answer;
            _photos = photos;
        }

        public int PhotosCount => _photos.Count;

        /// <summary>
        /// Any status other than Imported or Saved counts as not processed, so newly added or
        /// failed photos are all included.
        /// </summary>
        public int NotProcessedPhotosCount => _photos.Count(x => x.Status != ImportPhotoStatus.Imported && x.Status != ImportPhotoStatus.Saved);

        public CollectionPresenter<EditableMonitoringImportPhoto> GetPhotos()
        {
            return new CollectionPresenter<EditableMonitoringImportPhoto>(_photos);
        }

        public async Task<EditableMonitoringImportPhoto> CreatePhotoAsync(StandardizedPhoto photoData)
        {
            var photo = await MonitoringImportPhotoRepository.Instance.CreateNewPhotoAsync(_answer, photoData);
            // The photo is added to the list only after the repository call returns, so a failing
            // create leaves the list unchanged.
            _photos.Add(photo);

            return photo;
        }

        public async Task ChangePhotoAsync(StandardizedPhoto photoData, EditableMonitoringImportPhoto photo)
        {
            // A photo that is not editable is rejected before the repository is touched, with an
            // InvalidOperationException that has no message.
            if (!photo.CanEdit())
            {
                throw new InvalidOperationException();
            }

            await MonitoringImportPhotoRepository.Instance.ChangePhotoAsync(_answer, photoData, photo);
        }

        public async Task DeletePhotoAsync(EditableMonitoringImportPhoto photo)
        {
            if (!photo.CanDelete())
            {
                throw new InvalidOperationException();
            }

            await MonitoringImportPhotoRepository.Instance.DeletePhotoAsync(photo);
            // The photo leaves the local list only after the repository delete completes; if that
            // delete throws, the photo stays in the list.
            _photos.Remove(photo);
        }

        public void Import()
        {
            // Each call replaces the token source, so Cancel reaches only the most recent import;
            // an earlier source is not cancelled.
            _cancellatioToken = new CancellationTokenSource();
            // ToList hands over a snapshot, so photos added or removed afterwards do not change
            // the list the import was given.
            MonitoringImportPhotoRepository.Instance.Import(_answer, _photos.ToList(), _cancellatioToken.Token);
        }

        public async Task<bool> CheckIfPhotoFragmentExistsAsync(MonitoringQuestion monitoringQuestion)
        {
            var result = false;

            if (monitoringQuestion.CanContainPhotoFragment)
            {
                result = await MonitoringImportPhotoRepository.Instance.CheckIfPhotoFragmentExistsAsync(_answer, monitoringQuestion);
            }

            return result;
        }

        public async Task<MonitoringImportPhotoFragment> GetPhotoFragmentAsync(MonitoringQuestion monitoringQuestion, HistoricalMonitoringProduct monitoringProduct)
        {
            MonitoringImportPhotoFragment fragment = null;

            if (monitoringQuestion.CanContainPhotoFragment)
            {
                fragment = await MonitoringImportPhotoRepository.Instance.GetPhotoFragmentAsync(_answer, monitoringQuestion, monitoringProduct);

                if (fragment != null)
                {
                    // The file name comes from the local list; if no photo has the fragment's
                    // PhotoId, PhotoName is set to null.
                    var photo = _photos.FirstOrDefault(x => x.PhotoId == fragment.PhotoId);
                    fragment.PhotoName = photo?.FileName;
                }
            }

            return fragment;
        }

        public void Cancel()
        {
            // Before the first Import the source is null, so Cancel does nothing.
            if (_cancellatioToken != null)
            {
                _cancellatioToken.Cancel();
            }
        }

        internal async Task AddImportLogsAsync()
        {
            await MonitoringImportPhotoRepository.Instance.AddImportLogsAsync(_answer, _photos);
        }

        internal async Task SaveAsync()
        {
            await MonitoringImportPhotoRepository.Instance.SaveAsync(_answer, _photos);
        }

        internal async Task RevertNotSavedImportedPhotosAsync()
        {
            await MonitoringImportPhotoRepository.Instance.RevertNotSavedImportedPhotosAsync(_answer, _photos);
        }

        internal async Task RemovePhotoFragmentsAsync(HistoricalMonitoringProduct monitoringProduct)
        {
            await MonitoringImportPhotoRepository.Instance.RemovePhotoFragmentsAsync(_answer, monitoringProduct);
        }

        internal void RestorePhotoFragments(HistoricalMonitoringProduct monitoringProduct)
        {
            MonitoringImportPhotoRepository.Instance.RestorePhotoFragments(_answer, monitoringProduct);
        }
    }
}

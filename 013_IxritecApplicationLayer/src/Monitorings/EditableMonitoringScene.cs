/*
 * Holds the editable state of one monitoring scene: an ordered list of photo rows, an optional
 * stitched photo and a lazily assigned scene id, and carries it from editing through submission.
 * Rows and photos call back into the scene for their permission checks, so the scene enforces the
 * grid shape: a row may hold no more photos than the row above it unless stitching is allowed, and
 * the total photo count stays below MaxPhotosCount. Stored data is keyed by the answer's internal
 * id, or by its temporary id when that is null. SubmitAsync validates the scene, marks the answer,
 * re-keys storage, assigns a sequence number, stores the submitted status, may send the scene on,
 * and then raises Submited.
 */
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Dir;
using Ixritec.ApplicationLayer.Monitorings.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StandardizedPhoto = Ixritec.ApplicationLayer.Core.StandardizedPhoto;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class EditableMonitoringScene
    {
        /// <summary>
        /// Upper bound on the photo total across all rows: CanAddScenePhoto refuses once the sum
        /// reaches it, and SubmitValidation reports MaxPhotosExceeded above it, but only in
        /// background mode.
        /// </summary>
        public const int MaxPhotosCount = 60;
        public const int MaxPhotoLongSide = 3264;
        private readonly List<EditableMonitoringSceneRow> _rows;
        private readonly EditableMonitoringAnswer _monitoringAnswer;
        private readonly EditableMonitoringSceneType _sceneType;
        /// <summary>
        /// Set only at the end of a successful SubmitAsync; any later SubmitAsync call then throws.
        /// </summary>
        private bool _submitted;
        /// <summary>
        /// Null until Id is first read, unless a stored scene id is passed in on restore; Id then
        /// creates and keeps a Guid, so every storage call for this scene uses the same key.
        /// </summary>
        private Guid? _id;
        /// <summary>
        /// Set together with _stitchedPhotoFile in AddStitchedPhotoAsync and cleared with it in
        /// ClearAllDataAsync; SendSceneToDirAsync passes it on the non-foreground path, where it
        /// may be null.
        /// </summary>
        private DirStitchedPhotoFileData _dirStitchedPhotoData;
        private IFile _stitchedPhotoFile;

        internal EditableMonitoringScene(EditableMonitoringSceneType sceneType, EditableMonitoringAnswer monitoringAnswer, Guid? sceneId)
        {
            _rows = new List<EditableMonitoringSceneRow>();
            _monitoringAnswer = monitoringAnswer;
            _sceneType = sceneType;
            _id = sceneId;
        }

        /// <summary>
        /// Raised by OnSubmited as the last step of SubmitAsync, after all storage work has
        /// finished.
        /// </summary>
        internal event EventHandler<MonitoringSceneSubmitEventArgs> Submited;
        
        public IFile StitchedPhoto
        {
            get { return _stitchedPhotoFile; }
        }

        /// <summary>
        /// The orientation of the first photo found, scanning rows in order, fixes the orientation
        /// for new photos; with no photos it returns NotSpecified, which callers take to mean any
        /// orientation is allowed.
        /// </summary>
        public PhotoOrientation AllowedNewPhotoOrientation
        {
            get
            {
                var orientation = PhotoOrientation.NotSpecified;
                var photo = _rows.SelectMany(row => row.GetScenePhotos()).FirstOrDefault();
                if (photo != null)
                {
                    orientation = photo.PhotoOrientation;
                }
                return orientation;
            }
        }

        public PhotoOrientation AllowedChangePhotoOrientation
        {
            get
            {
                // When the scene holds exactly one photo, replacing it may use any orientation,
                // because that photo is what sets the rule; with two or more photos the
                // replacement must match the first photo.
                return _rows.Sum(row => row.PhotosCount) == 1 ? PhotoOrientation.NotSpecified : AllowedNewPhotoOrientation;
            }
        }

        public Guid Id
        {
            get
            {
                if (!_id.HasValue)
                {
                    _id = Guid.NewGuid();
                }
                return _id.Value;
            }
        }

        public bool CanAddSceneRow
        {
            get
            {
                // In background mode without stitching the scene is capped at two rows: with 0 or
                // 1 rows another can be added, with 2 it cannot. Every other combination allows
                // unlimited rows.
                if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background) && !ApplicationSessionContext.Instance.AllowStitchDirPhoto)
                {
                    return _rows.Count < 2;
                }
                return true;
            }
        }

        public CollectionPresenter<EditableMonitoringSceneRow> GetSceneRows()
        {
            return new CollectionPresenter<EditableMonitoringSceneRow>(_rows);
        }

        public EditableMonitoringSceneRow CreateSceneRow(int? axisY = null)
        {
            if (!CanAddSceneRow)
            {
                throw new InvalidOperationException("Unable to add scene row");
            }            
            // Without an explicit axisY the new row's Y is one past the current count; for
            // example, three existing rows give Y = 4. The row keeps a reference to this scene for
            // its permission checks.
            var newRow = new EditableMonitoringSceneRow(axisY ?? _rows.Count + 1, this, _sceneType, _monitoringAnswer);
            
            _rows.Add(newRow);
            return newRow;
        }

        public void RemoveSceneRow(EditableMonitoringSceneRow editableMonitoringSceneRow)
        {
            // The row's CanRemove holds only for an empty row that is currently last, so rows
            // always leave from the bottom.
            if (!editableMonitoringSceneRow.CanRemove)
            {
                throw new InvalidOperationException("Unable to remove scene row");
            }
            _rows.Remove(editableMonitoringSceneRow);
        }

        /// <summary>
        /// Checks run in a fixed order and the first one that fails decides the result.
        /// </summary>
        public EditableMonitoringSceneSubmitValidationStatus SubmitValidation()
        {
            var result = EditableMonitoringSceneSubmitValidationStatus.IsValid;

            // With no upload mode the result is NotDirLicense, whatever the rows hold.
            if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.None))
            {
                result = EditableMonitoringSceneSubmitValidationStatus.NotDirLicense;
            }
            else
            {
                if (_rows.Count > 0)
                {
                    var photosCount = _rows[0].PhotosCount;
                    // True when any row's photo count differs from the first row's; for example,
                    // rows with 3, 3 and 2 photos give MatrixIsNotFull unless stitching is
                    // allowed.
                    var isFull = _rows.Any(x => x.PhotosCount != photosCount);
                    if (isFull && !ApplicationSessionContext.Instance.AllowStitchDirPhoto)
                    {
                        result = EditableMonitoringSceneSubmitValidationStatus.MatrixIsNotFull;
                    }
                    else if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background))
                    {
                        if (_rows.Count > 2 && !ApplicationSessionContext.Instance.AllowStitchDirPhoto)
                        {
                            result = EditableMonitoringSceneSubmitValidationStatus.MaxRowsExceeded;
                        }
                        else if (_rows.Sum(x => x.PhotosCount) > MaxPhotosCount)
                        {
                            result = EditableMonitoringSceneSubmitValidationStatus.MaxPhotosExceeded;
                        }
                    }

                }
                else
                {
                    // A scene with no rows is never valid.
                    result = EditableMonitoringSceneSubmitValidationStatus.MatrixIsNotFull;
                }
            }
            return result;
        }

        public async Task AddStitchedPhotoAsync(StandardizedPhoto stitchedPhoto)
        {
            // Allowed only in background mode with stitching enabled. A null photo passes this
            // check but stores nothing and leaves any earlier stitched photo in place.
            if (!CanAddStitchedPhoto())
            {
                throw new InvalidOperationException("Unable add stitched photo.");
            }

            if (stitchedPhoto != null)
            {
                var stitchedPhotoId = Guid.NewGuid();

                // The stitched photo is stored unresized under a fresh Guid name, and that same
                // Guid and file are kept in _dirStitchedPhotoData for sending.
                _stitchedPhotoFile = await DigitalMerchandizingDataStorage.Instance.AddStitchedPhotoAsync(stitchedPhotoId.ToString(),
                                                                                                          await stitchedPhoto.GetPhotoDataAsync(StandardizedPhotoResizingType.None));
                _dirStitchedPhotoData = new DirStitchedPhotoFileData(stitchedPhotoId, _stitchedPhotoFile);
            }
        }

        public async Task ClearAllDataAsync()
        {
            // Loops over ToList copies of the rows and their photos. Each photo is deleted under
            // the same key AddScenePhotoAsync used: the internal answer id if set, otherwise the
            // temporary id.
            foreach (var row in _rows.ToList())
            {
                foreach (var scenePhoto in row.GetScenePhotos().ToList())
                {
                    if (_monitoringAnswer.MonitoringAnswerInternalId != null)
                    {
                        await DigitalMerchandizingDataStorage.Instance.RemovePhotoAsync(
                            _monitoringAnswer.MonitoringAnswerInternalId.Value,
                            Id, scenePhoto.Id.ToString());
                    }
                    else
                    {
                        await DigitalMerchandizingDataStorage.Instance.RemovePhotoAsync(
                            _monitoringAnswer.TemporaryAnswerInternalId,
                            Id, scenePhoto.Id.ToString());
                    }

                }
            }
            _rows.Clear();

            // The stitched photo is removed by file name, and both references are cleared so that
            // a later send carries no stitched data.
            if (_stitchedPhotoFile != null)
            {
                await DigitalMerchandizingDataStorage.Instance.RemoveStitchedPhotoAsync(_stitchedPhotoFile.Name);
                _stitchedPhotoFile = null;
                _dirStitchedPhotoData = null;
            }
        }

        public async Task<ReadOnlyMonitoringScene> SubmitAsync()
        {
            // The guards run in order: already submitted, then SubmitValidation, then the answer's
            // digital process status, which must still be NotMarked.
            if (_submitted)
            {
                throw new InvalidOperationException("Scene is already submitted");
            }
            if (SubmitValidation() != EditableMonitoringSceneSubmitValidationStatus.IsValid)
            {
                throw new InvalidOperationException("Scene is not valid");
            }
            if (await _monitoringAnswer.GetDigitalProcessStatusAsync() != DigitalProcessStatus.NotMarked)
            {
                throw new InvalidOperationException("Answer is already submitted");
            }
            
            // The internal id is captured before marking, so that ChangeAnswerIdInXmlIfneededAsync
            // can tell whether marking changed it.
            var originalAnswerId = _monitoringAnswer.MonitoringAnswerInternalId;

            await MarkDigitalMerchandizingIfNeededAsync();
            await ChangeAnswerIdInXmlIfneededAsync(originalAnswerId);
            
            // The steps from here on read MonitoringAnswerInternalId.Value, so they need the
            // answer to have an internal id by now; a null id makes Value throw
            // InvalidOperationException.
            int newSequenceNumber = await _sceneType.GetNewSequenceNumberAsync();
            
            await ChangeSceneSequenceNumberAsync(newSequenceNumber);
            await UpdateSceneStatusAsync();

            

            var readOnlyMonitoringScene = new ReadOnlyMonitoringScene(this, newSequenceNumber);
            // Sending is skipped on the Net and AndroidTablet platforms; the scene is still stored
            // as submitted there.
            if (!ApplicationSessionContext.Instance.PlatformType.Equals(PlatformType.Net) &&
                !ApplicationSessionContext.Instance.PlatformType.Equals(PlatformType.AndroidTablet))
            {
                await SendSceneToDirAsync(readOnlyMonitoringScene.SequenceNumber);
            }            

            
            // Reached only when every step above completes; an exception earlier leaves _submitted
            // false and raises no event.
            _submitted = true;
            OnSubmited(readOnlyMonitoringScene);
            return readOnlyMonitoringScene;
        }

        /// <summary>
        /// A row may drop its last photo if it is the bottom row, if the row below has fewer
        /// photos, or if stitching is allowed. For example, with rows of 4 and 3 the first row may
        /// drop to 3, but with rows of 3 and 3 it may not.
        /// </summary>
        internal bool CanRemoveLastPhoto(EditableMonitoringSceneRow row)
        {
            var result = false;
            var index = _rows.IndexOf(row);

            if (_rows.Count > index + 1)
            {
                if (_rows[index + 1].PhotosCount < row.PhotosCount || ApplicationSessionContext.Instance.AllowStitchDirPhoto)
                {
                    result = true;
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// The first row always passes the shape check. A later row may add a photo only while it
        /// has fewer photos than the row above (above 3 and this 2 is allowed, this 3 is not),
        /// unless stitching lifts the rule. In every case the total must stay below MaxPhotosCount.
        /// </summary>
        internal bool CanAddScenePhoto(EditableMonitoringSceneRow row)
        {
            bool result = false;
            int index = _rows.IndexOf(row);
            if (row.Equals(_rows.First()))
            {
                result = true;
            }
            else if (_rows[index - 1].PhotosCount > row.PhotosCount || ApplicationSessionContext.Instance.AllowStitchDirPhoto)
            {
                result = true;
            }

            if (result)
            {
                result = _rows.Sum(x => x.PhotosCount) < MaxPhotosCount;
            }

            return result;
        }

        /// <summary>
        /// Only the bottom row may be removed.
        /// </summary>
        internal bool CanRemoveRow(EditableMonitoringSceneRow row)
        {
            return row.Equals(_rows.Last());
        }

        /// <summary>
        /// Resumes the first stored scene of this type that is not yet submitted, or returns null
        /// if there is none. Stored images are grouped by Y into one row each, keeping that Y as
        /// AxisY, in the order in which each Y first appears.
        /// </summary>
        internal static async Task<EditableMonitoringScene> RestoreEditableMonitoringSceneAsync(EditableMonitoringSceneType sceneType, EditableMonitoringAnswer monitoringAnswer)
        {
            IEnumerable<SceneData> scenesForType;
            if (monitoringAnswer.MonitoringAnswerInternalId != null)
            {
                scenesForType = await DigitalMerchandizingDataStorage.Instance.GetScenesForSceneTypeAsync(monitoringAnswer.MonitoringAnswerInternalId.Value, sceneType.MonitoringSceneTypeInternalId);
            }
            else
            {
                scenesForType = await DigitalMerchandizingDataStorage.Instance.GetScenesForSceneTypeAsync(monitoringAnswer.TemporaryAnswerInternalId, sceneType.MonitoringSceneTypeInternalId);
            }

            var scene = scenesForType.FirstOrDefault(x => x.SceneStatus.Equals(MonitoringSceneStatus.NotSubmited));
            EditableMonitoringScene result = null;
            if (scene != null)
            {
                result = new EditableMonitoringScene(sceneType, monitoringAnswer, scene.SceneId);
                var sceneRows = new List<EditableMonitoringSceneRow>();
                foreach (var imagesForRow in scene.Images.GroupBy(x => x.Y))
                {
                    var row = new EditableMonitoringSceneRow(imagesForRow.Key, result, sceneType, monitoringAnswer);
                    await row.InitPhotosFromStorageAsync(imagesForRow.ToList());
                    sceneRows.Add(row);
                }
                // Rows are collected in a separate list and added once all of them have loaded
                // their photos.
                result._rows.AddRange(sceneRows);
            }
            return result;
        }

        protected virtual void OnSubmited(ReadOnlyMonitoringScene readOnlyMonitoringScene)
        {
            // The handler is copied to a local before the null check, so a subscriber removed
            // between the check and the call cannot cause a null invocation.
            var handler = Submited;
            if (handler != null)
            {
                handler.Invoke(this, new MonitoringSceneSubmitEventArgs(this, readOnlyMonitoringScene));
            }
        }

        private async Task UpdateSceneStatusAsync()
        {
            await DigitalMerchandizingDataStorage.Instance.ChangeSceneStatusAsync(
                _monitoringAnswer.MonitoringAnswerInternalId.Value, Id, MonitoringSceneStatus.Submited);
        }

        private async Task ChangeSceneSequenceNumberAsync(int newSequenceNumber)
        {
            await DigitalMerchandizingDataStorage.Instance.ChangeSceneSeqNoAsync(
                _monitoringAnswer.MonitoringAnswerInternalId.Value, Id, newSequenceNumber);
        }

        private async Task ChangeAnswerIdInXmlIfneededAsync(int? internalAnswerId)
        {
            // Re-keys stored data from the temporary id only when the internal id differs from the
            // value captured before marking.
            if (!_monitoringAnswer.MonitoringAnswerInternalId.Equals(internalAnswerId))
            {
                await ChangeAnswerIdInXmlFileAsync();
            }
        }

        private async Task MarkDigitalMerchandizingIfNeededAsync()
        {
            // Runs once per answer, guarded by WasSceneSubmitted. The answer is marked only when
            // every stored scene of this type is still not submitted; an empty list also counts,
            // since All is true for an empty sequence. The flag is set either way.
            if (!_monitoringAnswer.WasSceneSubmitted)
            {
                IEnumerable<SceneData> scenes;
                if (_monitoringAnswer.MonitoringAnswerInternalId != null)
                {
                    scenes = await DigitalMerchandizingDataStorage.Instance.GetScenesForSceneTypeAsync(_monitoringAnswer.MonitoringAnswerInternalId.Value, _sceneType.MonitoringSceneTypeInternalId);
                }
                else
                {
                    scenes = await DigitalMerchandizingDataStorage.Instance.GetScenesForSceneTypeAsync(_monitoringAnswer.TemporaryAnswerInternalId, _sceneType.MonitoringSceneTypeInternalId);
                }

                if (scenes.All(x => x.SceneStatus.Equals(MonitoringSceneStatus.NotSubmited)))
                {
                    await _monitoringAnswer.MarkForDigitalMerchandisingAsync();
                }
                _monitoringAnswer.WasSceneSubmitted = true;
            }
        }

        private async Task SendSceneToDirAsync(int sceneSeqNo)
        {
            var dirPhotoDatas = await DigitalMerchandizingDataStorage.Instance.GetDirPhotoDatas(_monitoringAnswer.MonitoringAnswerInternalId.Value, Id);

            // Foreground mode sends the new sequence number; the other path sends the scene id and
            // the stitched photo data instead.
            if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Foreground))
            {
                await DirRepository.Instance.SendDirSceneAsync(_monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, _monitoringAnswer, _sceneType.MonitoringSceneTypeInternalId, sceneSeqNo, dirPhotoDatas);
            }
            else
            {
                await DirRepository.Instance.SendRirSceneAsync(_monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, _monitoringAnswer, _sceneType.MonitoringSceneTypeInternalId,
                    Id, dirPhotoDatas, _dirStitchedPhotoData);
            }
        }

        private async Task ChangeAnswerIdInXmlFileAsync()
        {
            // Moves stored data from the temporary answer id to the internal one.
            await DigitalMerchandizingDataStorage.Instance.ChangeAnswerIdAsync(
                _monitoringAnswer.TemporaryAnswerInternalId, _monitoringAnswer.MonitoringAnswerInternalId.Value);
        }

        /// <summary>
        /// Stitching is possible only in background upload mode with AllowStitchDirPhoto set; the
        /// same pair lifts the row and shape limits elsewhere in this class.
        /// </summary>
        private bool CanAddStitchedPhoto()
        {
            return ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background)
                   && ApplicationSessionContext.Instance.AllowStitchDirPhoto;
        }
    }
}

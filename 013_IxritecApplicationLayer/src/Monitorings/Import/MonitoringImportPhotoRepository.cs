/*
 * Stores the photos imported into monitoring answers in one folder under the shared data folder,
 * and keeps their state in a JSON descriptor that ChangeAsync rewrites after every change.
 * InitAsync must run first because it creates the folder and loads the descriptor; the methods
 * that touch files rely on _folder being set. A photo moves from New to Uploaded, Analyzed,
 * Imported and then Saved. Import starts a background ImportAsync that uploads new photos, sends
 * their blob URLs to the analysis client and stores each response next to its photo. It then
 * applies the parsed results as integer answers and records photo fragments. SaveAsync or
 * RevertNotSavedImportedPhotosAsync later settles the imported photos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;
using DalleZo.StorageManager.Contract;
using DalleZo.StorageManager.Contract.UrlLinkCreator;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Newtonsoft.Json;
using BlMonitorings = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    /// <summary>
    /// Keeps the photos imported into monitoring answers, their analysis results and the photo fragments that show where an
    /// imported answer was read. Files live in one folder under the shared data folder; the bookkeeping is one JSON file there.
    /// An answer is keyed by its internal id, or by its temporary id until it is saved.
    /// </summary>
    internal class MonitoringImportPhotoRepository
    {
        /// <summary>
        /// Created under the shared data folder by InitAsync; every photo, result and descriptor
        /// file sits directly in it.
        /// </summary>
        private const string FolderName = "MonitoringImportPhotos";
        /// <summary>
        /// Read once by InitAsync and rewritten in full by every ChangeAsync.
        /// </summary>
        private const string DescriptorFileName = "MonitoringImportPhotos.json";
        /// <summary>
        /// A photo file is named after its photo id plus this extension, so each new Guid gives its
        /// own file name.
        /// </summary>
        private const string PhotoExtension = ".jpg";
        /// <summary>
        /// The analysis response of a photo is stored under the same photo id with this extension,
        /// so a photo and its result share a base name.
        /// </summary>
        private const string AnalyzedResultExtension = ".json";

        private static MonitoringImportPhotoRepository _instance;

        /// <summary>
        /// With a count of 1 this works as a mutex that can be held across awaits; it serializes
        /// descriptor reads in the query methods and every descriptor write in ChangeAsync.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1);
        /// <summary>
        /// Ids of photos handed to Import whose run has not finished yet; guarded by locking the
        /// set itself, because Import and the background ImportAsync touch it from different
        /// threads.
        /// </summary>
        private readonly HashSet<Guid> _processingPhotos = new HashSet<Guid>();
        private readonly IImportPhotoAnalysisClient _analysisClient = new ImportPhotoAnalysisClient();
        /// <summary>
        /// Null until InitAsync has run.
        /// </summary>
        private IFolder _folder;
        /// <summary>
        /// In-memory copy of the JSON file; it starts empty so the lists can be used when no file
        /// exists yet.
        /// </summary>
        private Descriptor _descriptor = new Descriptor();

        /// <summary>
        /// Created on first access; callers share one descriptor and one processing set through it.
        /// </summary>
        internal static MonitoringImportPhotoRepository Instance => _instance ?? (_instance = new MonitoringImportPhotoRepository());

        internal async Task InitAsync()
        {
            _folder = await ApplicationSessionContext.Instance.SharedDataFolder.CreateFolderAsync(FolderName);

            var file = await _folder.TryGetFileAsync(DescriptorFileName);
            if (file != null)
            {
                using (var reader = new StreamReader(await file.OpenStreamForReadAsync()))
                {
                    // A file that holds JSON null deserializes to null, so an empty descriptor is
                    // used instead.
                    _descriptor = JsonConvert.DeserializeObject<Descriptor>(await reader.ReadToEndAsync()) ?? new Descriptor();
                }
            }
        }

        internal IFolder GetPhotoStorageFolder()
        {
            return _folder;
        }

        internal async Task<List<EditableMonitoringImportPhoto>> GetPhotosAsync(EditableMonitoringAnswer answer)
        {
            // Before the answer is saved its photos are found under the temporary id; after
            // SaveAsync they are found under the internal id.
            var key = GetAnswerKey(answer);

            await _lock.WaitAsync();
            try
            {
                // New photo objects are built from the entries, so changing a returned photo does
                // not change the descriptor until a call such as SetStatusAsync or SaveAsync
                // copies it back through PhotoEntry.Update.
                return _descriptor.Photos.Where(x => x.AnswerKey == key)
                    .Select(x => new EditableMonitoringImportPhoto(x.PhotoId, x.StatusChangedAt, x.Status, x.FileName, x.AnalyzedResultFileName))
                    .ToList();
            }
            finally
            {
                _lock.Release();
            }
        }

        internal async Task<EditableMonitoringImportPhoto> CreateNewPhotoAsync(EditableMonitoringAnswer answer, StandardizedPhoto photoData)
        {
            var photoId = Guid.NewGuid();
            var fileName = photoId + PhotoExtension;
            // The file is written before the entry is added, so if writing throws no entry points
            // at a missing photo.
            await WriteFileAsync(fileName, await photoData.GetPhotoDataAsync(StandardizedPhotoResizingType.HighDefinition));

            var photo = new EditableMonitoringImportPhoto(photoId, CurrentDateTime.Instance.Get(), ImportPhotoStatus.New, fileName, null);
            // Update copies the New status, the creation time and the null result name from the
            // new photo into the entry.
            await ChangeAsync(() => _descriptor.Photos.Add(new PhotoEntry { AnswerKey = GetAnswerKey(answer), PhotoId = photoId, FileName = fileName }.Update(photo)));

            return photo;
        }

        /// <summary>
        /// The new picture replaces the file, so the photo goes back to New and its earlier analysis is dropped.
        /// </summary>
        internal async Task ChangePhotoAsync(EditableMonitoringAnswer answer, StandardizedPhoto photoData, EditableMonitoringImportPhoto photo)
        {
            // The new picture is written under the photo's existing file name, so the entry needs
            // no new file name.
            await WriteFileAsync(photo.FileName, await photoData.GetPhotoDataAsync(StandardizedPhotoResizingType.HighDefinition));
            // The old analysis belongs to the replaced picture, so its file is removed.
            await DeleteFileIfExistsAsync(photo.AnalyzedResultFileName);

            // Cleared before SetStatusAsync so that PhotoEntry.Update stores the null in the
            // descriptor as well.
            photo.AnalyzedResultFileName = null;
            await SetStatusAsync(photo, ImportPhotoStatus.New);
        }

        internal async Task DeletePhotoAsync(EditableMonitoringImportPhoto photo)
        {
            // Files are deleted first, then the photo entry and every fragment cut from that
            // photo, so no fragment refers to a deleted photo.
            await DeleteFileIfExistsAsync(photo.FileName);
            await DeleteFileIfExistsAsync(photo.AnalyzedResultFileName);

            await ChangeAsync(() =>
            {
                _descriptor.Photos.RemoveAll(x => x.PhotoId == photo.PhotoId);
                _descriptor.Fragments.RemoveAll(x => x.PhotoId == photo.PhotoId);
            });
        }

        internal Task<IFile> GetFileAsync(string fileName)
        {
            // Returns null for a missing file, as the other callers of TryGetFileAsync here check.
            return _folder.TryGetFileAsync(fileName);
        }

        internal async Task<string> GetAnalyzedResultAsync(Guid photoId)
        {
            string result = null;

            // No entry, no result name, or no file on disk each give a null result.
            var fileName = _descriptor.Photos.FirstOrDefault(x => x.PhotoId == photoId)?.AnalyzedResultFileName;
            var file = fileName != null ? await _folder.TryGetFileAsync(fileName) : null;
            if (file != null)
            {
                using (var reader = new StreamReader(await file.OpenStreamForReadAsync()))
                {
                    result = await reader.ReadToEndAsync();
                }
            }

            return result;
        }

        internal bool IsPhotoProcessing(EditableMonitoringImportPhoto photo)
        {
            lock (_processingPhotos)
            {
                // True from the moment Import marks the photo until the finally block of
                // ImportAsync removes its id.
                return _processingPhotos.Contains(photo.PhotoId);
            }
        }

        /// <summary>
        /// Runs in the background; the answer reports progress through its import events and ends with ImportFinished.
        /// </summary>
        internal void Import(EditableMonitoringAnswer answer, List<EditableMonitoringImportPhoto> photos, CancellationToken cancellationToken)
        {
            // An array copy, so later changes to the caller's list do not change which photos this
            // run handles.
            var importPhotoData = new ImportPhotoData(answer, photos.ToArray());
            lock (_processingPhotos)
            {
                // Marked before the task starts, so IsPhotoProcessing reports these photos at
                // once.
                _processingPhotos.UnionWith(photos.Select(x => x.PhotoId));
            }

            // Not awaited; ImportAsync catches its own exceptions and reports the outcome through
            // answer.OnImportFinished.
            Task.Run(() => ImportAsync(importPhotoData, cancellationToken));
        }

        internal async Task<bool> CheckIfPhotoFragmentExistsAsync(EditableMonitoringAnswer answer, MonitoringQuestion monitoringQuestion)
        {
            var key = GetAnswerKey(answer);

            await _lock.WaitAsync();
            try
            {
                // Fragments marked removed do not count, so a product removed through
                // RemovePhotoFragmentsAsync hides its fragments here.
                return _descriptor.Fragments.Any(x => x.AnswerKey == key && !x.IsRemoved && x.QuestionInternalId == monitoringQuestion.MonitoringQuestionInternalId);
            }
            finally
            {
                _lock.Release();
            }
        }

        internal async Task<MonitoringImportPhotoFragment> GetPhotoFragmentAsync(EditableMonitoringAnswer answer, MonitoringQuestion monitoringQuestion, HistoricalMonitoringProduct monitoringProduct)
        {
            var key = GetAnswerKey(answer);
            FragmentEntry fragment;

            await _lock.WaitAsync();
            try
            {
                // ApplyResultsAsync replaces any earlier fragment with the same answer, question
                // and product, so at most one match is expected.
                fragment = _descriptor.Fragments.FirstOrDefault(x => x.AnswerKey == key && !x.IsRemoved
                    && x.QuestionInternalId == monitoringQuestion.MonitoringQuestionInternalId && x.ProductInternalId == monitoringProduct.ProductInternalId);
            }
            finally
            {
                _lock.Release();
            }

            // The fragment object is built after the lock is released, from the entry's photo id
            // and corner coordinates.
            return fragment == null
                ? null
                : new MonitoringImportPhotoFragment(answer, monitoringQuestion, monitoringProduct, fragment.PhotoId, fragment.TopLeftX, fragment.TopLeftY, fragment.BottomRightX, fragment.BottomRightY);
        }

        /// <summary>
        /// A removed product only hides its fragments, so adding the product back restores them.
        /// </summary>
        internal Task RemovePhotoFragmentsAsync(EditableMonitoringAnswer answer, HistoricalMonitoringProduct monitoringProduct)
        {
            var key = GetAnswerKey(answer);

            return ChangeAsync(() =>
            {
                // Fragments are marked rather than deleted, so their coordinates stay stored;
                // fragments already marked are marked again.
                foreach (var fragment in _descriptor.Fragments.Where(x => x.AnswerKey == key && x.ProductInternalId == monitoringProduct.ProductInternalId))
                {
                    fragment.IsRemoved = true;
                }
            });
        }

        internal void RestorePhotoFragments(EditableMonitoringAnswer answer, HistoricalMonitoringProduct monitoringProduct)
        {
            var key = GetAnswerKey(answer);

            // Only the in-memory fragments change here; the JSON file holds the change once a
            // later ChangeAsync serializes the descriptor.
            lock (_descriptor)
            {
                foreach (var fragment in _descriptor.Fragments.Where(x => x.AnswerKey == key && x.ProductInternalId == monitoringProduct.ProductInternalId))
                {
                    fragment.IsRemoved = false;
                }
            }
        }

        /// <summary>
        /// Each imported photo not yet saved gets a log on the answer, naming the photo and its analysis result in storage;
        /// the result file is uploaded next to the photo.
        /// </summary>
        internal async Task AddImportLogsAsync(EditableMonitoringAnswer answer, List<EditableMonitoringImportPhoto> photos)
        {
            // Only Imported photos that have a result file are logged; photos that SaveAsync has
            // already moved to Saved are skipped.
            var importedPhotos = photos.Where(x => x.Status == ImportPhotoStatus.Imported && x.AnalyzedResultFileName != null).ToList();
            if (!importedPhotos.Any())
            {
                // With no such photo there is nothing to upload or log.
                return;
            }

            var resultFiles = new List<MonitoringImportDataFile>();
            foreach (var photo in importedPhotos)
            {
                var file = await _folder.TryGetFileAsync(photo.AnalyzedResultFileName);
                // A missing result file is left out of the upload, but its photo still gets a log
                // entry below.
                if (file != null)
                {
                    resultFiles.Add(new MonitoringImportDataFile(file));
                }
            }

            // The upload finishes before any log is added, so if it throws no log is written;
            // CancellationToken.None means the caller cannot cancel it.
            await CreateBlobUploader().UploadAsync(resultFiles, await GetSessionIdAsync(), CancellationToken.None);

            // The business-layer import log collection is changed only inside this scheduled
            // action.
            await CustomTaskScheduler.Schedule(() =>
            {
                var importLogs = answer.BlEditableMonitoringAnswer.ImportLogs;
                if (!importLogs.IsLoaded)
                {
                    // Loading first makes the new logs join the stored ones instead of an unloaded
                    // collection.
                    importLogs.LoadItems();
                }

                foreach (var photo in importedPhotos)
                {
                    importLogs.AddImportLog(new BlMonitorings.MonitoringAnswerImportLogData
                    {
                        FileName = photo.FileName,
                        ResultFileName = photo.AnalyzedResultFileName,
                        ImportedAt = photo.StatusChangedAt ?? CurrentDateTime.Instance.Get()
                    });
                }
            });
        }

        /// <summary>
        /// Called after the answer is saved: its photos move from the temporary id to the internal id and imported photos
        /// become Saved.
        /// </summary>
        internal async Task SaveAsync(EditableMonitoringAnswer answer, List<EditableMonitoringImportPhoto> photos)
        {
            // If the answer already has an internal id, the key is that id; otherwise it equals
            // temporaryKey and the key moves below change nothing.
            var key = GetAnswerKey(answer);
            var temporaryKey = answer.TemporaryAnswerInternalId.ToString();

            // The in-memory photos change first; the Update calls inside ChangeAsync then copy
            // their new status into the entries.
            foreach (var photo in photos.Where(x => x.Status == ImportPhotoStatus.Imported))
            {
                photo.StatusChangedAt = CurrentDateTime.Instance.Get();
                photo.ChangeStatus(ImportPhotoStatus.Saved);
            }

            await ChangeAsync(() =>
            {
                // Every entry under the temporary key moves, including photos that are not in the
                // passed list.
                foreach (var entry in _descriptor.Photos.Where(x => x.AnswerKey == temporaryKey))
                {
                    entry.AnswerKey = key;
                }

                foreach (var fragment in _descriptor.Fragments.Where(x => x.AnswerKey == temporaryKey))
                {
                    fragment.AnswerKey = key;
                }

                foreach (var photo in photos)
                {
                    // Update runs for every passed photo, not only the ones that just became
                    // Saved.
                    _descriptor.Photos.FirstOrDefault(x => x.PhotoId == photo.PhotoId)?.Update(photo);
                }
            });
        }

        /// <summary>
        /// Answers imported from a photo but never saved are lost, so such photos go back to Analyzed and their fragments are
        /// dropped; a new import applies them again.
        /// </summary>
        internal async Task RevertNotSavedImportedPhotosAsync(EditableMonitoringAnswer answer, List<EditableMonitoringImportPhoto> photos)
        {
            // Only Imported photos revert; Saved photos and photos in earlier states stay as they
            // are.
            var revertedPhotos = photos.Where(x => x.Status == ImportPhotoStatus.Imported).ToList();

            foreach (var photo in revertedPhotos)
            {
                photo.StatusChangedAt = CurrentDateTime.Instance.Get();
                photo.ChangeStatus(ImportPhotoStatus.Analyzed);
            }

            await ChangeAsync(() =>
            {
                foreach (var photo in revertedPhotos)
                {
                    _descriptor.Photos.FirstOrDefault(x => x.PhotoId == photo.PhotoId)?.Update(photo);
                    // Every fragment cut from the photo is removed, whether or not it is marked
                    // removed.
                    _descriptor.Fragments.RemoveAll(x => x.PhotoId == photo.PhotoId);
                }
            });
        }

        /// <summary>
        /// When the activity ends, every import photo, result and fragment is deleted.
        /// </summary>
        internal async Task ClearActivityContextAsync()
        {
            if (_folder == null)
            {
                // InitAsync has not run, so there is nothing stored to clear.
                return;
            }

            // A copy of the entries is walked while files are deleted; the lists are emptied
            // afterwards in one descriptor write.
            foreach (var entry in _descriptor.Photos.ToList())
            {
                await DeleteFileIfExistsAsync(entry.FileName);
                await DeleteFileIfExistsAsync(entry.AnalyzedResultFileName);
            }

            await ChangeAsync(() =>
            {
                _descriptor.Photos.Clear();
                _descriptor.Fragments.Clear();
            });
        }

        /// <summary>
        /// Each stage picks photos by their status at that moment, so a run can resume earlier
        /// work. For photos in states New and Analyzed, the first is uploaded, analyzed and
        /// imported, while the second is only imported. A photo left Uploaded by an earlier run
        /// goes straight to analysis.
        /// </summary>
        private async Task ImportAsync(ImportPhotoData importPhotoData, CancellationToken cancellationToken)
        {
            var answer = importPhotoData.Answer;
            // Starts as Ok; each failure path replaces it with a new object, so ProcessedProduct
            // and NotImportedQuestions are filled only when every stage succeeds.
            var finishedEventArgs = new MonitoringImportFinishedEventArgs(MonitoringImportResult.Ok);

            try
            {
                var sessionId = await GetSessionIdAsync();
                var blobUploader = CreateBlobUploader();

                var newPhotos = importPhotoData.Photos.Where(x => x.Status == ImportPhotoStatus.New).ToList();
                // The callback marks each photo Uploaded as soon as its upload is done and raises
                // a progress event on the answer.
                await blobUploader.UploadAsync(newPhotos, sessionId, cancellationToken, photo => SetStatusAsync(photo, ImportPhotoStatus.Uploaded, answer, importPhotoData));

                // Queried again after the upload, so this also picks up photos uploaded in an
                // earlier run but not analyzed.
                var uploadedPhotos = importPhotoData.Photos.Where(x => x.Status == ImportPhotoStatus.Uploaded).ToList();
                if (uploadedPhotos.Any())
                {
                    // The container data is fetched once and used to build the URL of each photo.
                    var container = await blobUploader.GetImportPhotoContainerDataAsync(sessionId, cancellationToken);
                    foreach (var photo in uploadedPhotos)
                    {
                        // Cancellation is checked before each photo, so a photo already analyzed
                        // keeps its stored result.
                        cancellationToken.ThrowIfCancellationRequested();

                        var analyzeResponse = await _analysisClient.AnalyzeDocumentFromUriAsync(GetBlobUri(container, photo.FileName), cancellationToken);
                        // Set before writing, so SetStatusAsync copies the result name into the
                        // entry together with the Analyzed status.
                        photo.AnalyzedResultFileName = photo.PhotoId + AnalyzedResultExtension;
                        await WriteFileAsync(photo.AnalyzedResultFileName, System.Text.Encoding.UTF8.GetBytes(analyzeResponse));
                        await SetStatusAsync(photo, ImportPhotoStatus.Analyzed, answer, importPhotoData);
                    }
                }

                // A set, so a product answered from several cells or photos counts once in
                // ProcessedProduct.
                var processedProducts = new HashSet<int>();
                var notImportedQuestions = new List<NotImportedQuestion>();
                foreach (var photo in importPhotoData.Photos.Where(x => x.Status == ImportPhotoStatus.Analyzed))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The result is read back from its file, so photos analyzed in an earlier run
                    // are imported the same way as ones analyzed just now.
                    var results = _analysisClient.ToImportPhotoAnalysisResults(await GetAnalyzedResultAsync(photo.PhotoId));
                    await ApplyResultsAsync(answer, photo, results, processedProducts, notImportedQuestions);
                    // If applying the results throws, the photo stays Analyzed and the next import
                    // applies them again.
                    await SetStatusAsync(photo, ImportPhotoStatus.Imported, answer, importPhotoData);
                }

                finishedEventArgs.ProcessedProduct = processedProducts.Count;
                finishedEventArgs.NotImportedQuestions = notImportedQuestions;
            }
            catch (OperationCanceledException)
            {
                // Cancellation gives its own result and is not logged.
                finishedEventArgs = new MonitoringImportFinishedEventArgs(MonitoringImportResult.Cancelled);
            }
            catch (NetworkCommunicationException ex)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync($"MonitoringImportPhoto ImportAsync NetworkCommunicationException: {ex}");
                finishedEventArgs = new MonitoringImportFinishedEventArgs(MonitoringImportResult.NetworkError);
            }
            catch (Exception ex)
            {
                await ApplicationSessionContext.Instance.Logger.LogErrorAsync($"MonitoringImportPhoto ImportAsync exception: {ex}");
                finishedEventArgs = new MonitoringImportFinishedEventArgs(MonitoringImportResult.Error);
            }
            finally
            {
                lock (_processingPhotos)
                {
                    // Runs in every outcome, so IsPhotoProcessing turns false for all photos of
                    // this run.
                    _processingPhotos.ExceptWith(importPhotoData.Photos.Select(x => x.PhotoId));
                }
            }

            // Raised after the try block, once per run, with the Ok or failure arguments chosen
            // above.
            answer.OnImportFinished(finishedEventArgs);
        }

        /// <summary>
        /// A product row is matched to a monitoring product by product id, and a cell to the integer question whose OCR position
        /// equals the cell's position. Cells with no such question, or with a value that is not a whole number, are reported as not
        /// imported.
        /// </summary>
        private async Task ApplyResultsAsync(EditableMonitoringAnswer answer, EditableMonitoringImportPhoto photo, List<ImportProductAnalysisResult> results,
            HashSet<int> processedProducts, List<NotImportedQuestion> notImportedQuestions)
        {
            // Only integer questions that can hold a photo fragment and have an OCR position can
            // receive imported values.
            var questions = (await answer.GetQuestionsAsync()).OfType<IntegerMonitoringQuestion>()
                .Where(x => x.CanContainPhotoFragment && x.BlMonitoringQuestion.OcrPosition.HasValue)
                .ToList();
            var productListPresenter = await answer.GetAllProductsFromMonitoringAsync();

            var productInternalIds = new Dictionary<string, int>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var monitoringProducts = answer.BlEditableMonitoringAnswer.MonitoringProducts.Clone();
                monitoringProducts.LoadItems(new BlMonitorings.MonitoringProductCollectionFilterBuilder(), new BlMonitorings.MonitoringProductSortingBuilder());
                foreach (var monitoringProduct in monitoringProducts)
                {
                    // Products without an id are skipped, and of several products with the same id
                    // the first one keeps its internal id.
                    if (monitoringProduct.Id != null && !productInternalIds.ContainsKey(monitoringProduct.Id))
                    {
                        productInternalIds.Add(monitoringProduct.Id, monitoringProduct.ProductInternalId);
                    }
                }
            });

            var fragments = new List<FragmentEntry>();
            foreach (var result in results)
            {
                // Rows with no product id, or an id not in this monitoring, are skipped without
                // being reported as not imported.
                if (result.ProductRealId == null || !productInternalIds.TryGetValue(result.ProductRealId, out var productInternalId))
                {
                    continue;
                }

                var product = await productListPresenter.GetProductAsync(productInternalId);
                if (product == null)
                {
                    continue;
                }

                foreach (var questionResult in result.Questions.Values)
                {
                    // The first question whose OCR position equals the cell position receives the
                    // value.
                    var question = questions.FirstOrDefault(x => x.BlMonitoringQuestion.OcrPosition == questionResult.Position);
                    // The value is trimmed before parsing, so " 12 " gives 12, while "12.5" or an
                    // empty cell fails and is reported with the question text, or with null text
                    // when no question matched.
                    if (question == null || !int.TryParse(questionResult.Value?.Trim(), out var value))
                    {
                        notImportedQuestions.Add(new NotImportedQuestion(question?.Text, questionResult.Position));
                        continue;
                    }

                    await product.SetAnswerAsync(question, value);
                    // Counted only after an answer is set, so a product whose cells all fail does
                    // not count as processed.
                    processedProducts.Add(productInternalId);

                    var boundingRegions = questionResult.BoundingRegions;
                    // Without bounding regions the answer is still set, but no fragment is stored.
                    if (boundingRegions != null)
                    {
                        fragments.Add(new FragmentEntry
                        {
                            AnswerKey = GetAnswerKey(answer),
                            QuestionInternalId = question.MonitoringQuestionInternalId,
                            ProductInternalId = productInternalId,
                            PhotoId = photo.PhotoId,
                            TopLeftX = boundingRegions.TopLeftX,
                            TopLeftY = boundingRegions.TopLeftY,
                            BottomRightX = boundingRegions.BottomRightX,
                            BottomRightY = boundingRegions.BottomRightY
                        });
                    }
                }
            }

            // All fragments of the photo are written in one descriptor change. Each replaces any
            // fragment with the same answer, question and product, so a later photo's reading
            // supersedes an earlier one and clears a removed mark.
            await ChangeAsync(() =>
            {
                foreach (var fragment in fragments)
                {
                    _descriptor.Fragments.RemoveAll(x => x.AnswerKey == fragment.AnswerKey && x.QuestionInternalId == fragment.QuestionInternalId && x.ProductInternalId == fragment.ProductInternalId);
                    _descriptor.Fragments.Add(fragment);
                }
            });
        }

        /// <summary>
        /// When answer is given, importPhotoData must be given too, because the progress event is
        /// built from its photos; ChangePhotoAsync passes neither and raises no event.
        /// </summary>
        private async Task SetStatusAsync(EditableMonitoringImportPhoto photo, ImportPhotoStatus status, EditableMonitoringAnswer answer = null, ImportPhotoData importPhotoData = null)
        {
            photo.StatusChangedAt = CurrentDateTime.Instance.Get();
            photo.ChangeStatus(status);
            // The in-memory photo changes first, then its status, time and result name are copied
            // into the entry, if one exists.
            await ChangeAsync(() => _descriptor.Photos.FirstOrDefault(x => x.PhotoId == photo.PhotoId)?.Update(photo));

            answer?.OnImportStatusChanged(new MonitoringImportStatusChangedEventArgs(new MonitoringImportProgress(importPhotoData.Photos)));
        }

        private static string GetBlobUri(StorageConnectionResult container, string fileName)
        {
            // The file name is escaped so characters such as spaces form a valid URL.
            return new UrlLinkCreatorFactory().Create(container.Type, ApplicationSessionContext.Instance.ServerBasePath)
                .CreateDownloadUrl(container.Url, Uri.EscapeDataString(fileName));
        }

        private static string GetAnswerKey(EditableMonitoringAnswer answer)
        {
            // Uses the internal id once the answer has one, otherwise the temporary id, so
            // SaveAsync has to move entries from the second key to the first.
            return answer.MonitoringAnswerInternalId?.ToString() ?? answer.TemporaryAnswerInternalId.ToString();
        }

        private static async Task<Guid> GetSessionIdAsync()
        {
            return (await new AuthenticationManager().GetLocalToken()).SessionId;
        }

        private static IImportMonitoringBlobUploader CreateBlobUploader()
        {
            // A new uploader is built for each call, on the session's network client factory.
            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;

            return new ImportMonitoringBlobUploader(new BlobStorageUrlProvider(networkClientFactory), new BlobStorageService(networkClientFactory),
                ApplicationSessionContext.Instance.ServerBasePath, new NetworkCommunicationParams { Certificate = null, ServerCredential = null });
        }

        private async Task WriteFileAsync(string fileName, byte[] data)
        {
            // The whole byte array is written in one call to a file obtained with CreateFileAsync.
            var file = await _folder.CreateFileAsync(fileName, true);
            using (var stream = await file.OpenStreamForWriteAsync())
            {
                await stream.WriteAsync(data, 0, data.Length);
            }
        }

        private async Task DeleteFileIfExistsAsync(string fileName)
        {
            // A null name or a missing file makes this a no-op, so callers can pass
            // AnalyzedResultFileName even when no analysis exists.
            var file = fileName != null ? await _folder.TryGetFileAsync(fileName) : null;
            if (file != null)
            {
                await file.DeleteAsync();
            }
        }

        /// <summary>
        /// Holds _lock for the change and the file write, so descriptor writes never overlap.
        /// SemaphoreSlim is not reentrant, so a caller that already holds _lock would wait forever
        /// here.
        /// </summary>
        private async Task ChangeAsync(Action change)
        {
            await _lock.WaitAsync();
            try
            {
                string json;
                // The change and the serialization run under the descriptor monitor, the same lock
                // RestorePhotoFragments takes, so the JSON never captures half of a change.
                lock (_descriptor)
                {
                    change();
                    json = JsonConvert.SerializeObject(_descriptor);
                }

                // The whole descriptor is written on every change rather than appended.
                var file = await _folder.CreateFileAsync(DescriptorFileName, true);
                using (var writer = new StreamWriter(await file.OpenStreamForWriteAsync()))
                {
                    await writer.WriteAsync(json);
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Serialized as is into the JSON file, so renaming a property changes the stored format.
        /// </summary>
        private class Descriptor
        {
            public List<PhotoEntry> Photos { get; set; } = new List<PhotoEntry>();
            public List<FragmentEntry> Fragments { get; set; } = new List<FragmentEntry>();
        }

        private class PhotoEntry
        {
            public string AnswerKey { get; set; }
            public Guid PhotoId { get; set; }
            public ImportPhotoStatus Status { get; set; }
            public DateTime? StatusChangedAt { get; set; }
            public string FileName { get; set; }
            public string AnalyzedResultFileName { get; set; }

            /// <summary>
            /// Copies only the fields that change over a photo's life; the answer key, photo id and
            /// file name are set when the entry is created or moved by SaveAsync.
            /// </summary>
            public PhotoEntry Update(EditableMonitoringImportPhoto photo)
            {
                Status = photo.Status;
                StatusChangedAt = photo.StatusChangedAt;
                AnalyzedResultFileName = photo.AnalyzedResultFileName;

                return this;
            }
        }

        /// <summary>
        /// Coordinates come from the bounding regions of the analysis result; IsRemoved hides the
        /// fragment without losing it.
        /// </summary>
        private class FragmentEntry
        {
            public string AnswerKey { get; set; }
            public int QuestionInternalId { get; set; }
            public int ProductInternalId { get; set; }
            public Guid PhotoId { get; set; }
            public int TopLeftX { get; set; }
            public int TopLeftY { get; set; }
            public int BottomRightX { get; set; }
            public int BottomRightY { get; set; }
            public bool IsRemoved { get; set; }
        }
    }
}

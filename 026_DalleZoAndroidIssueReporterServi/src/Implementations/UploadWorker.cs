/*
 * Runs a WorkManager background job that uploads issue-report archives through
 * AndroidIssueReporter. The constructor copies the job's input data into fields, and DoWork then
 * either retries pending uploads or uploads one named archive. A private shared-preferences file
 * remembers the name of the last archive uploaded here; if the incoming name matches it, the
 * pending-upload retry runs instead of a second upload. Each run ends with a logged success
 * result, even when an exception occurred.
 */
using Android.Content;
using AndroidX.Work;
using System;
using DalleZo.IssueReporter.Core;

namespace DalleZo.AndroidIssueReporterService.Implementations
{
    /// <summary>
    /// UploadWorker
    /// </summary>
    public class UploadWorker : Worker
    {
        /// <summary>
        /// AndroidIssueReporterServiceUploadWorker
        /// </summary>
        private const string AndroidIssueReporterServiceUploadWorker = nameof(AndroidIssueReporterServiceUploadWorker);

        /// <summary>
        /// LastArchiveFileName
        /// </summary>
        private const string LastArchiveFileName = nameof(LastArchiveFileName);

        /// <summary>
        /// _uploadPackageDataXml
        /// </summary>
        private string? _uploadPackageDataXml;

        /// <summary>
        /// _archiveFilePath
        /// </summary>
        private string? _archiveFilePath;

        /// <summary>
        /// _archiveFileName
        /// </summary>
        private string? _archiveFileName;

        /// <summary>
        /// _context
        /// </summary>
        private Context? _context;

        /// <summary>
        /// _uploadNotUploade
        /// </summary>
        private bool _uploadNotUploade;

        /// <summary>
        /// UploadWorker
        /// </summary>
        /// <param name="context"></param>
        /// <param name="workerParameters"></param>
        public UploadWorker(Context context, WorkerParameters workerParameters) : base(context, workerParameters)
        {
            _context = context;
            // These keys must match the ones used when the work request's input data was built; a
            // string key that is absent comes back null, which later skips the single-archive
            // upload.
            _uploadPackageDataXml = workerParameters.InputData.GetString("uploadPackageDataXml");
            _archiveFilePath = workerParameters.InputData.GetString("archiveFilePath");
            _archiveFileName = workerParameters.InputData.GetString("archiveFileName");
            // Absent flag defaults to false, which selects the single-archive path.
            _uploadNotUploade = workerParameters.InputData.GetBoolean("uploadNotUploade", false);
            IssueReporterService.Logger.LogInfo($"Created UploadWorker");
        }

        /// <summary>
        /// DoWork
        /// </summary>
        /// <returns></returns>
        public override Result DoWork()
        {
            // Получение отмеченных необходимых пакетов на отправку.
            IssueReporterService.Logger.LogInfo($"UploadWorker DoWork Start");            
            try
            {
                // Init runs with the worker's context on every DoWork call, before either upload
                // method is used.
                AndroidIssueReporter.Instance.Init(_context);
                if (_uploadNotUploade == true)
                {
                    IssueReporterService.Logger.LogInfo($"UploadWorker DoWork UploadNotUploadedPackagesAsync");
                    // Wait blocks the worker thread until the async upload completes, because
                    // DoWork must return its result synchronously; a failure surfaces as an
                    // exception caught below.
                    AndroidIssueReporter.Instance.UploadNotUploadedPackagesAsync().Wait();
                }
                else
                {
                    // If any input is null, nothing is uploaded and the job still returns success.
                    if (_context != null && _uploadPackageDataXml != null && _archiveFilePath != null && _archiveFileName != null)
                    {
                        bool isUploadArchiveFileName = false;
                        using (var sharedPreferences = Android.App.Application.Context.GetSharedPreferences(AndroidIssueReporterServiceUploadWorker, FileCreationMode.Private))
                        {
                            if (sharedPreferences.Contains(LastArchiveFileName))
                            {
                                // Example: stored name "a.zip" and incoming "a.zip" gives true, so
                                // the retry branch runs; incoming "b.zip" gives false and the
                                // archive is uploaded.
                                isUploadArchiveFileName = _archiveFileName == sharedPreferences.GetString(LastArchiveFileName, string.Empty);
                            }
                        }

                        
                        if (!isUploadArchiveFileName)
                        {
                            IssueReporterService.Logger.LogInfo($"UploadWorker DoWork UploadPackageAsync : {_archiveFilePath}{_archiveFileName}");
                            // If this upload throws, control jumps to the catch and the name below
                            // is not recorded, so a later run with the same name uploads it again.
                            AndroidIssueReporter.Instance.UploadPackageAsync(_uploadPackageDataXml, _archiveFilePath, _archiveFileName).Wait();
                            using (var sharedPreferences = Android.App.Application.Context.GetSharedPreferences(AndroidIssueReporterServiceUploadWorker, FileCreationMode.Private))
                            {
                                using (var editorPreferences = sharedPreferences.Edit())
                                {
                                    editorPreferences.PutString(LastArchiveFileName, _archiveFileName);
                                    // Apply queues the write without waiting for it to reach
                                    // storage.
                                    editorPreferences.Apply();
                                }
                            }
                        }
                        else
                        {
                            IssueReporterService.Logger.LogInfo($"UploadWorker DoWork UploadNotUploadedPackagesAsync : {_archiveFileName}");
                            AndroidIssueReporter.Instance.UploadNotUploadedPackagesAsync().Wait();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, not rethrown, so they do not change the returned
                // result.
                IssueReporterService.Logger.LogInfo(ex.ToString());
            }

            IssueReporterService.Logger.LogInfo($"UploadWorker DoWork End");
            // Returning success marks the request finished, so WorkManager does not reschedule it
            // even after a logged failure.
            return Result.InvokeSuccess();
        }
    }
}

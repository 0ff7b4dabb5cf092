/*
 * Shared string and character constants for blob synchronization. They cover XML names for reading
 * a blob listing, local folder names, log file base names joined by an underscore separator, and
 * the start, end, count and failure messages for foreground and background upload and download
 * runs. Because the class and its members are internal, they are visible only inside this
 * assembly. Being const, the values are copied into each using call site at compile time, so
 * editing one means rebuilding every assembly that uses it.
 */
namespace DalleZo.BlobSynchronization.Core
{
    internal class Constants
    {
        /// <summary>
        /// Absolute XPath from the document root: each match is one Blob element of an
        /// EnumerationResults listing, and the element names below are read relative to that match.
        /// </summary>
        internal const string BlobElementSelector = "/EnumerationResults/Blobs/Blob";

        /// <summary>
        /// Name is a direct child of the matched Blob element.
        /// </summary>
        internal const string BlobNameElement = "Name";

        internal const string BlobPropertiesElement = "Properties";

        /// <summary>
        /// In this listing layout Content-Length is nested inside the Properties element, not
        /// directly under Blob, so it is reached through BlobPropertiesElement.
        /// </summary>
        internal const string BlobSizeElement = "Content-Length";

        internal const string SyncFolder = "SyncBlobs";

        internal const string DownloadBlobsFolder = "DownloadBlobs";

        internal const string UploadBlobsFolder = "UploadBlobs";

        internal const string UploadedBlobsFolder = "UploadedBlobs";

        internal const string LogFolder = "BlobLogs";

        internal const string TempFolder = "Temp";

        internal const string BlobBackgroundSynchronizationLogFileName = "BlobBackgroundSynchronization";

        internal const string BlobSynchronizationLogFileName = "BlobSynchronization";

        internal const string BlobsLogFileName = "Blobs";

        internal const char Separator = '_';

        /// <summary>
        /// Both prefixes end in a space so the appended exception text or file name reads without
        /// extra padding.
        /// </summary>
        internal const string ExceptionLogElement = "Exception: ";

        internal const string ExceptionFileNameLogElement = "Filename: ";

        internal const string BlobUploadSynchronizationStartLog = "Blob upload synchronization start.";

        internal const string BlobUploadSynchronizationEndLog = "Blob upload synchronization end.";

        internal const string BlobUploadSynchronizationEndWithNetworkErrorLog = "Blob upload synchronization end. (interrupted - connection problem)";

        internal const string BlobUploadSynchronizationEndWithUnknownLog = "Blob upload synchronization end. (interrupted - unknown error)";

        internal const string BlobUploadSynchronizationEndWithCanceledErrorLog = "Blob upload synchronization end. (cancelled)";

        /// <summary>
        /// Composite format with two placeholders: string.Format(SuccessfullyUploadedLog, 3, 5)
        /// gives "Succesfully uploaded: 3/5".
        /// </summary>
        internal const string SuccessfullyUploadedLog = "Succesfully uploaded: {0}/{1}";

        /// <summary>
        /// Ends in a colon with no trailing space, unlike the exception prefixes above.
        /// </summary>
        internal const string NotSentLog = "Not sent:";

        internal const string BlobDownloadSynchronizationStartLog = "Blob download synchronization start.";

        internal const string BlobDownloadSynchronizationEndLog = "Blob download synchronization end.";

        internal const string BlobDownloadSynchronizationEndWithCanceledErrorLog = "Blob download synchronization end. (cancelled)";

        internal const string BlobDownloadSynchronizationEndWithUnknownErrorLog = "Blob download synchronization end. (unknown error)";

        internal const string SuccessfullyDownloadedLog = "Succesfully downloaded: {0}/{1}";

        internal const string NotDownloadedLog = "Not downloaded:";

        internal const string BlobBackgroundUploadSynchronizationStartLog = "Blob background upload synchronization start.";

        internal const string BlobBackgroundUploadSynchronizationEndLog = "Blob background  upload synchronization end.";

        internal const string BlobBackgroundUploadSynchronizationEndWithNetworkErrorLog = "Blob background  upload synchronization end. (connection problem)";

        internal const string BlobBackgroundUploadSynchronizationEndWithUnknownLog = "Blob background  upload synchronization end. (unknown error)";

        internal const string BlobBackgroundUploadSynchronizationEndWithCanceledErrorLog = "Blob background  upload synchronization end. (cancelled)";

        /// <summary>
        /// Same text as SuccessfullyUploadedLog, so a line built from either template reads
        /// identically.
        /// </summary>
        internal const string SuccessfullyBackgroundUploadedLog = "Succesfully uploaded: {0}/{1}";

        internal const string NotBackgroundSentLog = "Not sent:";

        internal const string BlobBackgroundDownloadSynchronizationStartLog = "Blob background download synchronization start.";

        internal const string BlobBackgroundDownloadSynchronizationEndLog = "Blob background download synchronization end.";

        internal const string BlobBackgroundDownloadSynchronizationEndWithCanceledErrorLog = "Blob background download synchronization end. (cancelled)";

        /// <summary>
        /// Same text as SuccessfullyDownloadedLog; the same {0}/{1} arguments apply.
        /// </summary>
        internal const string SuccessfullyBackgroundDownloadedLog = "Succesfully downloaded: {0}/{1}";

        internal const string NotBackgroundDownloadedLog = "Not downloaded:";
    }
}

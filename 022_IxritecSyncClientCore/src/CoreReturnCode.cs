namespace Ixritec.Sync.Client.Core
{
    /// <summary>
    /// The core return code.
    /// </summary>
    public class CoreReturnCode
    {
        #region Constants and Fields

        /// <summary>
        /// The success code.
        /// </summary>
        public const int Success = 0;

        /// <summary>
        /// The synchronization already running code.
        /// </summary>
        public const int SynchronizationRunning = 50;

        /// <summary>
        /// The synchronization beginning failure code.
        /// </summary>
        public const int SynchronizationBeginningFailure = 100;

        /// <summary>
        /// The authentication failure code.
        /// </summary>
        public const int AuthenticationFailure = 101;

        /// <summary>
        /// The user is already synchronizing code.
        /// </summary>
        public const int UserAlreadySynchronizing = 102;

        /// <summary>
        /// The upload failure code.
        /// </summary>
        public const int UploadFailure = 200;

        /// <summary>
        /// The download failure code.
        /// </summary>
        public const int DownloadFailure = 300;

        /// <summary>
        /// The synchronization ending failure code.
        /// </summary>
        public const int SynchronizationEndingFailure = 400;

        /// <summary>
        /// The download upgrade script failure.
        /// </summary>
        public const int DownloadUpgradeScriptFailure = 600;

        /// <summary>
        /// The too many users on server.
        /// </summary>
        public const int TooManyUsersOnServer = 900;

        /// <summary>
        /// The rejected by server code.
        /// </summary>
        public const int RejectedByServer = 999;

        /// <summary>
        /// The canceled code.
        /// </summary>
        public const int Canceled = 5000;

        #endregion Constants and Fields
    }
}

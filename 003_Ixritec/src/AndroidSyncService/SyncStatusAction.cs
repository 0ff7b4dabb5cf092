// ReSharper disable CheckNamespace

namespace AndroidSyncService
{
    /// <summary>
    /// Код из ответа сервера - какие данные нужно синхронизировать.
    /// </summary>
    internal enum SyncStatusAction
    {
        /// <summary>
        /// Только данные.
        /// </summary>
        Data = 0,

        /// <summary>
        /// Данные и загрузка блобов.
        /// </summary>
        UploadBlobs = 1,

        /// <summary>
        /// Данные и выгрузка блобов.
        /// </summary>
        DownloadBlobs = 2
    }
}

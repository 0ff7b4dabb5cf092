// ReSharper disable CheckNamespace

namespace AndroidSyncService
{
    /// <summary>
    /// Результат синхронизации.
    /// </summary>
    internal enum SyncStatus
    {
        /// <summary>
        /// Данные синхронизированы успешно.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Данные синхронизированы с ошибками.
        /// </summary>
        Failed = 1
    }
}

namespace AndroidPushNotificationService
{
    /// <summary>
    /// Типы действий.
    /// </summary>
    class ActionTypeName
    {
        /// <summary>
        /// Подключение.
        /// </summary>
        internal const string Connect = "ixritec.pushNotification.connect";

        /// <summary>
        /// Отключение.
        /// </summary>
        internal const string Disconnect = "ixritec.pushNotification.disconnect";

        /// <summary>
        /// Получение неотправленных промежуточных результатов распознавания.
        /// </summary>
        internal const string GetIntermediateResults = "ixritec.pushNotification.getIntermediateResults";

        /// <summary>
        /// Проверка подключения.
        /// </summary>
        internal const string KeepAlive = "ixritec.pushNotification.keepAlive";

        /// <summary>
        /// Обработанное push сообщение мониторинга.
        /// </summary>
        internal const string MonitoringProcessed = "ixritec.pushNotification.monitoringProcessed";

        /// <summary>
        /// Обработанное push сообщение запроса потребителя.
        /// </summary>
        internal const string CustomerRequestProcessed = "ixritec.pushNotification.customerRequestProcessed";

        /// <summary>
        /// Интент, сообщашющий об обработанном Push сообщении с информацией о промежуточных результатах распознавания ДиР.
        /// </summary>
        internal const string DirIntermediateResultAvailable = "ixritec.pushNotification.dirIntermediateResultAvailable";

        /// <summary>
        /// Состояние соединения.
        /// </summary>
        internal const string ConnectionState = "ixritec.pushNotification.connectionState";
    }
}

namespace DalleZo.AndroidServices.Core
{
    /// <summary>
    /// Kinds of background service hosted by the app.
    /// </summary>
    public enum AndroidServiceType
    {
        Rallato,
        Printing,
        Synchronization,
        SalesFolder,
        PushNotification,
        Remui,
    }
}

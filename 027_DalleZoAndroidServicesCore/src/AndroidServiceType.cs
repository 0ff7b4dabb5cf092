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

        // Names the services pass for their own slot.
        Sync = Synchronization,
        Monitoring = Rallato,
        DataSync = SalesFolder,
        Location = Printing,
        LocationBackground = Remui,
    }
}

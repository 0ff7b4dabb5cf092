namespace Ixritec.BusinessLayer.Configurations
{
    public enum ActivityBackgroundSynchronizationMode
    {
        /// <summary>
        /// Activity is uploaded only (in background)
        /// </summary>
        UploadOnly = 0,
        /// <summary>
        /// normal background sync
        /// </summary>
        Normal = 1,
        Sync = Normal,
        Both = 2,
    }
}

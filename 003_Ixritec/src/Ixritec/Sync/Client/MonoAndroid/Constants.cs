/*
 * Folder names for synchronization data and for temporary files.
 */
namespace Ixritec.Sync.Client.MonoAndroid
{
    public class Constants
    {
        public const string SyncFolder = "Synchronization";
        public const string TempFolder = "Temp";
    }
}

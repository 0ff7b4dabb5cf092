/*
 * Contract for building AndroidSyncInfo, either from an Intent or asynchronously from shared
 * preferences plus a SecurityKeysHandler, with the sync mode defaulting to OfflineOnly.
 */
using System.Threading.Tasks;
using Android.Content;
using DalleZo.Core.Implementations.IO;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.MonoAndroid.SyncInfoCreating
{
    public interface ISyncInfoCreator
    {
        AndroidSyncInfo Create(Intent intent);
        Task<AndroidSyncInfo> CreateAsync(ISharedPreferences sharedPreferences, SecurityKeysHandler securityKeysHandler,
            SyncMode syncMode = SyncMode.OfflineOnly);
    }
}

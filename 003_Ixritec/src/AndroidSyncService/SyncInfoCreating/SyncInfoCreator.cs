/*
 * Builds an AndroidSyncInfo either from an Intent's string extras (Create) or from a
 * SharedPreferences store plus a SecurityKeysHandler for secret values (CreateAsync). Both paths
 * follow the same order. They first check mandatory keys and throw SyncInfoCreatingException with
 * a return code on failure. Next they build the info from the mandatory values. Last, they copy
 * every key not listed as reserved into syncInfo.Parameters and add the last sync error session id
 * and details read from the "AndroidSync" preferences file. The constructor flags choose which
 * mandatory set the Intent path checks and how sync mode text maps to a SyncMode.
 */
using Android.App;
using Android.Content;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.Sync.Client.MonoAndroid.SyncInfoCreating;
using Ixritec.Sync.Contract;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.Sync.Client.MonoAndroid;
using System.Collections.Generic;
using System.Reflection;

namespace AndroidSyncService.SyncInfoCreating
{
    public class SyncInfoCreator : ISyncInfoCreator
    {
        private readonly Context context;
        /// <summary>
        /// When true, the Intent path neither requires nor parses the SyncMode extra and always
        /// uses SyncMode.Full.
        /// </summary>
        private readonly bool _onlyDownloadBlobs;
        /// <summary>
        /// Picks the Automatic or Manual variant when ParseSyncMode maps "Normal" or "UploadOnly".
        /// </summary>
        private readonly bool _isBackgroundSynchronization;

        /// <summary>
        /// Listed among the expected keys in both paths, so this extra or preference is never
        /// copied into the custom parameters.
        /// </summary>
        public const string ExtraDataNameParentAppPackageName = "com.afs.re.services.CALLING_PACKAGE";

        private readonly IEnumerable<string> mandatoryExtraDataNames = new[]
        {
            ServiceStartExtraDataName.ConnectionString,
            ServiceStartExtraDataName.ServerUri,
            ServiceStartExtraDataName.UserId,
            ServiceStartExtraDataName.SyncMode,
            ServiceStartExtraDataName.BlobsFolderPath
        };

        /// <summary>
        /// Same set as mandatoryExtraDataNames minus SyncMode, because the blobs-only path never
        /// reads the sync mode.
        /// </summary>
        private readonly IEnumerable<string> onlyDownloadBlobsMandatoryExtraDataNames = new[]
        {
            ServiceStartExtraDataName.ConnectionString,
            ServiceStartExtraDataName.ServerUri,
            ServiceStartExtraDataName.UserId,
            ServiceStartExtraDataName.BlobsFolderPath
        };

        /// <summary>
        /// Checked by the preferences path only; server auth login, certificate alias and sync mode
        /// are optional there, and the sync mode comes from the CreateAsync argument instead.
        /// </summary>
        private readonly IEnumerable<string> mandatorySharedPreferencesKeys = new[]
        {
            SharedPreferencesKeys.ConnectionString,
            SharedPreferencesKeys.ServerUri,
            SharedPreferencesKeys.BaseUri,
            SharedPreferencesKeys.UserId,
            SharedPreferencesKeys.BlobsFolderPath
        };

        public SyncInfoCreator(Context context, bool onlyDownloadBlobs, bool isBackgroundSynchronization)
        {
            this.context = context;
            this._onlyDownloadBlobs = onlyDownloadBlobs;
            this._isBackgroundSynchronization = isBackgroundSynchronization;
        }

        /// <summary>
        /// Validation must run first: GetSyncInfoWithMandatoryValues calls ParseSyncMode, which
        /// throws a bare InvalidDataException rather than SyncInfoCreatingException if the mode had
        /// not been checked.
        /// </summary>
        public AndroidSyncInfo Create(Intent intent)
        {
            this.EnsureMandatoryExtraDataArePresent(intent);
            this.EnsureSyncModeIsConvertible(intent);

            AndroidSyncInfo syncInfo = this.GetSyncInfoWithMandatoryValues(intent);

            this.AddCustomParameters(syncInfo, intent);

            return syncInfo;
        }

        /// <summary>
        /// The password is fetched from secure storage before the info is built, and any SyncMode
        /// stored in preferences is ignored in favour of the argument.
        /// </summary>
        public async Task<AndroidSyncInfo> CreateAsync(ISharedPreferences sharedPreferences, SecurityKeysHandler securityKeysHandler, SyncMode syncMode = SyncMode.Full)
        {
            EnsureMandatoryExtraDataArePresent(sharedPreferences);

            AndroidSyncInfo syncInfo = GetSyncInfoWithMandatoryValues(sharedPreferences, syncMode, await securityKeysHandler.GetValueAsync(SharedPreferencesKeys.ServerAuthPass));

            await this.AddCustomParametersAsync(syncInfo, sharedPreferences, securityKeysHandler);

            return syncInfo;
        }

        private void EnsureMandatoryExtraDataArePresent(Intent intent)
        {
            IEnumerable<string> missingExtraDataNames;

            if (this._onlyDownloadBlobs)
            {
                // A name counts as missing when the extra is absent or its string value is null or
                // empty, so an extra set to "" is reported too.
                missingExtraDataNames = this.onlyDownloadBlobsMandatoryExtraDataNames.Where(x => !intent.HasExtra(x) || string.IsNullOrEmpty(intent.GetStringExtra(x))).Select(x => x);
            }
            else
            {
                missingExtraDataNames = this.mandatoryExtraDataNames.Where(x => !intent.HasExtra(x) || string.IsNullOrEmpty(intent.GetStringExtra(x))).Select(x => x);
            }

            if (missingExtraDataNames.Any())
            {
                // The details are the missing names joined by commas, letting the caller report
                // all of them at once.
                this.InvokeError(AndroidReturnCode.MandatoryParametersMissing, string.Join(",", missingExtraDataNames));
            }
        }

        private void EnsureMandatoryExtraDataArePresent(ISharedPreferences sharedPreferences)
        {
            IEnumerable<string> missingExtraDataNames = mandatorySharedPreferencesKeys.Where(x => !sharedPreferences.Contains(x) || string.IsNullOrEmpty(sharedPreferences.GetString(x, null))).Select(x => x);

            if (missingExtraDataNames.Any())
            {
                InvokeError(AndroidReturnCode.MandatoryParametersMissing, string.Join(",", missingExtraDataNames));
            }
        }

        /// <summary>
        /// Always throws, so callers continue after it only when the check passed.
        /// </summary>
        private void InvokeError(int returnCode, string returnDetails = null)
        {
            throw new SyncInfoCreatingException(returnCode, returnDetails);
        }

        /// <summary>
        /// Parses once purely to convert an InvalidDataException into the UnknownSyncMode return
        /// code; the blobs-only path skips this because it never reads the mode.
        /// </summary>
        private void EnsureSyncModeIsConvertible(Intent intent)
        {
            if (!this._onlyDownloadBlobs)
            {
                try
                {
                    this.ParseSyncMode(intent);
                }
                catch (InvalidDataException)
                {
                    this.InvokeError(AndroidReturnCode.UnknownSyncMode);
                }
            }
        }

        private AndroidSyncInfo GetSyncInfoWithMandatoryValues(Intent intent)
        {
            SyncMode syncMode = this._onlyDownloadBlobs ? SyncMode.Full : this.ParseSyncMode(intent);

            // The service address is ServerUri with "/Synchronization/SyncService.svc" appended,
            // while the raw ServerUri goes in the next slot. The optional "AccessKey" extra
            // defaults to an empty string.
            return new AndroidSyncInfo(intent.GetStringExtra(ServiceStartExtraDataName.ConnectionString),
                intent.Extras.ContainsKey("AccessKey") ? intent.GetStringExtra("AccessKey") : string.Empty,
                $"{intent.GetStringExtra(ServiceStartExtraDataName.ServerUri)}/Synchronization/SyncService.svc",
                intent.GetStringExtra(ServiceStartExtraDataName.ServerUri),
                intent.GetStringExtra(ServiceStartExtraDataName.BlobsFolderPath),
                this.GetBasicHttpCredentials(intent.GetStringExtra(ServiceStartExtraDataName.BasicAuthLogin), intent.GetStringExtra(ServiceStartExtraDataName.BasicAuthPassword)),
                this.GetCertificate(intent.GetStringExtra(ServiceStartExtraDataName.CertificateAlias)),
                syncMode, intent.GetStringExtra(ServiceStartExtraDataName.UserId));
        }

        /// <summary>
        /// Unlike the Intent path, ServerUri is passed unchanged as the service address, BaseUri
        /// fills the next slot, and the access key is always empty.
        /// </summary>
        private AndroidSyncInfo GetSyncInfoWithMandatoryValues(ISharedPreferences sharedPreferences, SyncMode syncMode, string serverAuthPassword)
        {
            return new AndroidSyncInfo(
                sharedPreferences.GetString(SharedPreferencesKeys.ConnectionString, null),
                string.Empty,
                sharedPreferences.GetString(SharedPreferencesKeys.ServerUri, null),
                sharedPreferences.GetString(SharedPreferencesKeys.BaseUri, null),
                sharedPreferences.GetString(SharedPreferencesKeys.BlobsFolderPath, null),
                GetBasicHttpCredentials(sharedPreferences.GetString(SharedPreferencesKeys.ServerAuthLogin, null), serverAuthPassword),
                GetCertificate(sharedPreferences.GetString(SharedPreferencesKeys.CertificateAlias, null)),
                syncMode,
                sharedPreferences.GetString(SharedPreferencesKeys.UserId, null));
        }

        /// <summary>
        /// Returns null unless both login and password are non-empty; a login without a password
        /// yields no credentials.
        /// </summary>
        private ServerCredential GetBasicHttpCredentials(string login, string password)
        {
            ServerCredential serverCredentials = null;

            if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(password))
            {
                serverCredentials = new ServerCredential
                {
                    UserName = login,
                    Password = password
                };
            }

            return serverCredentials;
        }

        /// <summary>
        /// An empty or null alias returns null with no error. Otherwise the async factory call is
        /// blocked on. A ClientCertificateNotFoundException maps to CertificateWithAliasNotFound,
        /// and any other ClientCertificateException maps to ErrorWhenLoadingCertificateWithAlias
        /// with the exception text.
        /// </summary>
        private AndroidClientCertificate GetCertificate(string certificateAlias)
        {
            var certificateFactory = new AndroidClientCertificateFactory(this.context);
            AndroidClientCertificate certificate = null;

            if (!string.IsNullOrEmpty(certificateAlias))
            {
                try
                {
                    certificate = (AndroidClientCertificate)certificateFactory.CreateAsync(certificateAlias).GetAwaiter().GetResult();
                }
                catch (ClientCertificateNotFoundException)
                {
                    this.InvokeError(AndroidReturnCode.CertificateWithAliasNotFound);
                }
                catch (ClientCertificateException exception)
                {
                    this.InvokeError(AndroidReturnCode.ErrorWhenLoadingCertificateWithAlias, exception.ToString());
                }
            }

            return certificate;
        }

        /// <summary>
        /// Every extra whose key is not a reserved name is copied as a string. The last error
        /// session id and details are then added, and may be null when nothing is stored.
        /// </summary>
        private void AddCustomParameters(AndroidSyncInfo syncInfo, Intent intent)
        {
            IEnumerable<string> expectedExtrasKeys = GetExpectedExtrasKeys();

            foreach (var key in intent.Extras.KeySet())
            {
                if (!expectedExtrasKeys.Contains(key))
                {
                    syncInfo.Parameters.Add(key, intent.GetStringExtra(key));
                }
            }

            var lastSynchronizationDataErrorSessionId = GetLastSynchronizationDataErrorSessionId();
            var lastSynchronizationDataErrorDetails = GetLastSynchronizationDataErrorDetails();
            syncInfo.Parameters.Add(SystemParameterNames.LastSyncSessionId, lastSynchronizationDataErrorSessionId);
            syncInfo.Parameters.Add(SystemParameterNames.LastSyncMessage, lastSynchronizationDataErrorDetails);
        }

        private async Task AddCustomParametersAsync(AndroidSyncInfo syncInfo, ISharedPreferences sharedPreferences, SecurityKeysHandler securityKeysHandler)
        {
            IEnumerable<string> expectedSharedPreferencesKeys = GetExpectedSharedPreferencesKeys();

            // Preference values are objects; non-null ones are stored via ToString and null ones
            // stay null.
            foreach (KeyValuePair<string, object> item in sharedPreferences.All)
            {
                if (!expectedSharedPreferencesKeys.Contains(item.Key))
                {
                    syncInfo.Parameters.Add(item.Key, item.Value == null? null : item.Value.ToString());
                    // The log masks the value of the user session id parameter as "***" and shows
                    // null values as "NULL".
                    var sParamReport = item.Value == null? "NULL" : item.Key == ServiceStartExtraDataName.UserSessionIdParam ? "***" : item.Value.ToString();
                    SyncService.Logger.LogNotice($"SyncInfoCreator CustomParameters : {item.Key}{sParamReport}");
                }
            }

            // Secure storage supplies the user session id only when no preference already provided
            // it.
            if(!syncInfo.Parameters.ContainsKey(ServiceStartExtraDataName.UserSessionIdParam))
            {
                var userSessionId = await securityKeysHandler.GetValueAsync(AndroidSync.AndroidSyncUserSessionIdKey);
                syncInfo.Parameters.Add(ServiceStartExtraDataName.UserSessionIdParam, userSessionId);
            }
            // These two guards let a preference with the same name take precedence over the stored
            // last sync error values.
            if (!syncInfo.Parameters.ContainsKey(SystemParameterNames.LastSyncSessionId))
            {
                var lastSynchronizationDataErrorSessionId = GetLastSynchronizationDataErrorSessionId();
                syncInfo.Parameters.Add(SystemParameterNames.LastSyncSessionId, lastSynchronizationDataErrorSessionId);
                SyncService.Logger.LogNotice($"SyncInfoCreator CustomParameters Add LastSyncSessionId ");
            }
            if (!syncInfo.Parameters.ContainsKey(SystemParameterNames.LastSyncMessage))
            {
                var lastSynchronizationDataErrorDetails = GetLastSynchronizationDataErrorDetails();
                syncInfo.Parameters.Add(SystemParameterNames.LastSyncMessage, lastSynchronizationDataErrorDetails);
                SyncService.Logger.LogNotice($"SyncInfoCreator CustomParameters Add LastSyncMessage ");
            }
        }

        /// <summary>
        /// Reflection reads every public field of ServiceStartExtraDataName as a static string
        /// value, so a new extra name added there is automatically treated as reserved. The list is
        /// rebuilt on each call.
        /// </summary>
        private static IEnumerable<string> GetExpectedExtrasKeys()
        {
            List<string> expectedExtrasKeys = new List<string>
            {
                ExtraDataNameParentAppPackageName,
            };

            FieldInfo[] fields = typeof(ServiceStartExtraDataName).GetFields();
            foreach (FieldInfo field in fields)
            {
                expectedExtrasKeys.Add((string)field.GetValue(null));
            }

            return expectedExtrasKeys;
        }

        /// <summary>
        /// Same reflection approach over SharedPreferencesKeys, so every preference key defined
        /// there is excluded from the custom parameters.
        /// </summary>
        private static IEnumerable<string> GetExpectedSharedPreferencesKeys()
        {
            List<string> expectedSharedPreferencesKeys = new List<string>
            {
                ExtraDataNameParentAppPackageName
            };

            FieldInfo[] fields = typeof(SharedPreferencesKeys).GetFields();
            foreach (FieldInfo field in fields)
            {
                expectedSharedPreferencesKeys.Add((string)field.GetValue(null));
            }

            return expectedSharedPreferencesKeys;
        }

        /// <summary>
        /// Matching is ordinal and ignores case. For example, "normal" during background
        /// synchronization gives AutomaticNormal, and "UPLOADONLY" when not in the background gives
        /// ManualUploadOnly. A null or unrecognized value throws InvalidDataException.
        /// </summary>
        private SyncMode ParseSyncMode(Intent intent)
        {
            SyncMode syncMode;
            string syncModeStr = intent.GetStringExtra(ServiceStartExtraDataName.SyncMode);
            if ("Full".Equals(syncModeStr, StringComparison.OrdinalIgnoreCase))
            {
                syncMode = SyncMode.Full;
            }
            else if ("Normal".Equals(syncModeStr, StringComparison.OrdinalIgnoreCase))
            {
                syncMode = this._isBackgroundSynchronization ? SyncMode.AutomaticNormal : SyncMode.ManualNormal;
            }
            else if ("UploadOnly".Equals(syncModeStr, StringComparison.OrdinalIgnoreCase))
            {
                syncMode = this._isBackgroundSynchronization ? SyncMode.AutomaticUploadOnly : SyncMode.ManualUploadOnly;
            }
            else
            {
                throw new InvalidDataException("Invalid sync mode: " + syncModeStr);
            }

            return syncMode;
        }

        private string GetLastSynchronizationDataErrorSessionId()
        {
            string sessionId = null;
            // Reads the private "AndroidSync" file through Application.Context rather than the
            // injected context and disposes the handle after the read; a missing key leaves the
            // result null.
            using (var preferences = Application.Context.GetSharedPreferences("AndroidSync", FileCreationMode.Private))
            {
                if (preferences.Contains("LastSynchronizationDataErrorSessionId"))
                {
                    sessionId = preferences.GetString("LastSynchronizationDataErrorSessionId", null);
                }
            }

            return sessionId;
        }

        private string GetLastSynchronizationDataErrorDetails()
        {
            string lastSynchronizationDataErrorDetails = null;
            // Same lookup as the session id, for the stored details of the last sync data error.
            using (var preferences = Application.Context.GetSharedPreferences("AndroidSync", FileCreationMode.Private))
            {
                if (preferences.Contains("LastSynchronizationDataErrorDetails"))
                {
                    lastSynchronizationDataErrorDetails = preferences.GetString("LastSynchronizationDataErrorDetails", null);
                }
            }

            return lastSynchronizationDataErrorDetails;
        }
    }

}

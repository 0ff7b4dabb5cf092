/*
 * Android-side sync settings: extends SyncInfo with a base URI, a blobs folder path and an Android
 * client certificate, and can persist the whole set. SaveAsync stages plain values in one
 * SharedPreferences editor and writes secrets through SecurityKeysHandler as it goes, awaiting
 * each write. The editor is applied only after the parameter loop. If anything throws first, the
 * staged preferences are not stored, while secure writes already made remain.
 */
using Android.Content;
using System;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.Sync.Client.Core;
using Ixritec.Sync.Contract;
using AndroidSyncService;

namespace Ixritec.Sync.Client.MonoAndroid.SyncInfoCreating
{
	public class AndroidSyncInfo : SyncInfo
	{
		readonly string _baseUri;
		readonly string _blobsFolderPath;
		/// <summary>
		/// Stored as AndroidClientCertificate; SaveAsync reads its Alias.
		/// </summary>
		readonly AndroidClientCertificate _clientCertificate;

		public AndroidSyncInfo(string connectionString, string key, string serverUri, string baseUri, string blobsFolderPath,
			ServerCredential basicHttpCredential, AndroidClientCertificate clientCertificate, SyncMode syncMode, string userId)
			: base(connectionString, key, serverUri, basicHttpCredential, clientCertificate, syncMode, userId)
		{
			_baseUri = baseUri;
			_blobsFolderPath = blobsFolderPath;
			_clientCertificate = clientCertificate;
		}

		public AndroidClientCertificate ClientCertificate
		{
			get { return _clientCertificate; }
		}

		public string BaseUri
		{
			get { return _baseUri; }
		}

		public string BlobsFolderPath
		{
			get { return _blobsFolderPath; }
		}

		/// <summary>
		/// Writes the settings to shared preferences. The session id and the basic-auth password go
		/// to secure storage instead, and all other parameters are written under their own keys.
		/// </summary>
		public async Task SaveAsync(ISharedPreferences prefs, SecurityKeysHandler securityKeysHandler)
		{
			using (var editor = prefs.Edit())
			{
				editor.PutString("ConnectionStringKey", ConnectionString);
                editor.PutString("ServerUriKey", ServerUri);
                editor.PutString("BaseUriKey", BaseUri);
                editor.PutString("BlobsFolderPathKey", BlobsFolderPath);
				// With no credential, or with an empty user name or password, nothing is written
				// for that key, so any value saved earlier stays.
				if (ServerCredential != null)
				{
					if (!String.IsNullOrEmpty(ServerCredential.UserName))
					{
						editor.PutString("ServerAuthLoginKey", ServerCredential.UserName);
					}
					if (!String.IsNullOrEmpty(ServerCredential.Password))
					{
						await securityKeysHandler.SetValueAsync("ServerAuthPassKey", ServerCredential.Password);
					}
				}
				if (ClientCertificate != null)
				{
					editor.PutString("CertificateAliasKey", ClientCertificate.Alias);
				}
                editor.PutString("UserIdKey", UserId);

                foreach (var item in Parameters)
				{
					// A null session id is saved as an empty string, and the secure key comes from
					// AndroidSync rather than from the parameter name.
					if (item.Key.Equals("UserSessionId"))
					{
                        await securityKeysHandler.SetValueAsync(AndroidSync.AndroidSyncUserSessionIdKey, item.Value ?? string.Empty);
                    }
					else
					{
						editor.PutString(item.Key, item.Value);
						// Key and value are logged with no separator: key Region with value EU
						// logs RegionEU, and a null value shows as NULL.
						var tempValue = item.Value != null ? item.Value : "NULL";
                        SyncService.Logger.LogNotice($"AndroidSyncInfo Save CustomParameters : {item.Key}{tempValue}");
					}
				}

                editor.Apply();
			}
		}
	}
}

/*
 * Settings for federated authentication. They keep the token folder and token data of the base
 * settings, add a flag for whether authentication may run in offline mode, and report Federated as
 * their Type.
 */
using System.Runtime.CompilerServices;

namespace Ixritec.ApplicationLayer.Android.Android
{
    public class AndroidFederatedAuthenticationSettings : AndroidAuthenticationSettings
    {
        public AndroidFederatedAuthenticationSettings(string tokenFolderPath, string tokenData, bool isAuthenticationOfflineModeEnabled) 
        : base (tokenFolderPath, tokenData)
        {
            IsAuthenticationOfflineModeEnabled = isAuthenticationOfflineModeEnabled;
        }

        public bool IsAuthenticationOfflineModeEnabled { get; set; }

        public override AndroidAuthenticationType Type { get { return AndroidAuthenticationType.Federated; } }
    }
}

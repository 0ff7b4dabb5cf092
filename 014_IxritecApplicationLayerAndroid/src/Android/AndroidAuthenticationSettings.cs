/*
 * Holds the token folder path and token data used for authentication, and reports Basic as its
 * Type. Subclasses override Type so callers can tell the kinds of settings apart.
 */
using System.Runtime.CompilerServices;

namespace Ixritec.ApplicationLayer.Android.Android
{
    public class AndroidAuthenticationSettings
    {
        public AndroidAuthenticationSettings(string tokenFolderPath, string tokenData)
        {
            TokenFolderPath = tokenFolderPath;
            TokenData = tokenData;
        }

        public string TokenData { get; set; }

        public string TokenFolderPath { get; set; }

        public virtual AndroidAuthenticationType Type { get { return AndroidAuthenticationType.Basic; } }
    }
}

/*
 * Keeps one flag in application settings recording whether the last authentication was federated.
 * The flag is stored as the string form of a bool, and reading it gives null when it is missing,
 * empty or not a bool.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Security
{
    internal class LastAuthentication
    {
        private const string IsLastAuthenticationWithFederatedLoginKey = "IsLastAuthenticationWithFederatedLogin";

        internal static void SaveIsAuthenticationWithFederatedLogin(bool isAuthenticationWithFederatedLogin)
        {
			SaveBoolForKey(IsLastAuthenticationWithFederatedLoginKey, isAuthenticationWithFederatedLogin);
        }

        internal static bool? GetIsLastAuthenticationWithFederatedLogin()
        {
			return GetBoolForKey(IsLastAuthenticationWithFederatedLoginKey);
        }

        /// <summary>
        /// A new settings object is created from the factory on each call, and the bool is stored
        /// as "True" or "False".
        /// </summary>
        private static void SaveBoolForKey(string key, bool syncStatus)
        {
            IApplicationSettings applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            applicationSettings.SetSettingAsString(key, syncStatus.ToString());
        }

        /// <summary>
        /// Boolean.TryParse ignores case, so "true" gives true, while an empty value or "yes" gives
        /// null.
        /// </summary>
        private static bool? GetBoolForKey(string key)
        {
            bool? result = null;
            string resultString = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create().GetSettingAsString(key);

            if (!string.IsNullOrEmpty(resultString))
            {
                bool resultBool;
                bool parsed = Boolean.TryParse(resultString, out resultBool);
                if (parsed)
                {
                    result = resultBool;
                }
            }
            return result;
        }
    }
}

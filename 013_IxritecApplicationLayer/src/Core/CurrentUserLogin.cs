/*
 * Saves and reads the current user's login as a string setting under one fixed key. Each call
 * creates a fresh, ungrouped settings object from the session's factory.
 */
namespace Ixritec.ApplicationLayer.Core
{
    class CurrentUserLogin
    {
        private const string CurrentUserLoginKey = "CurrentUserLoginKey";

        internal static void SaveLogin(string currentUserLogin)
        {
            ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create().SetSettingAsString(CurrentUserLoginKey, currentUserLogin);
        }

        internal static string GetLogin()
        {
            return ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create().GetSettingAsString(CurrentUserLoginKey);
        }
    }
}

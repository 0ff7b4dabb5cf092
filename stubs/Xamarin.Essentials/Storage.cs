// Stand-in for Xamarin.Essentials' SecureStorage and Preferences: values kept in the host's shared preferences (a file per name under the root folder).
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private const string Alias = "xamarinessentials.securestorage";

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(Store.GetString(key, null));
        }

        public static Task SetAsync(string key, string value)
        {
            // Writes the value as plain text, where Xamarin.Essentials encrypts it with a key kept
            // in the Android keystore before storing it.
            Store.Edit().PutString(key, value).Commit();
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            bool existed = Store.Contains(key);
            Store.Edit().Remove(key).Commit();
            return existed;
        }

        public static void RemoveAll()
        {
            Store.Edit().Clear().Commit();
        }

        private static ISharedPreferences Store
        {
            get { return Application.Context.GetSharedPreferences(Alias, FileCreationMode.Private); }
        }
    }

    public static class Preferences
    {
        private const string DefaultName = "xamarinessentials";

        public static bool ContainsKey(string key)
        {
            return Store.Contains(key);
        }

        public static string Get(string key, string defaultValue)
        {
            return Store.GetString(key, defaultValue);
        }

        public static int Get(string key, int defaultValue)
        {
            return Store.GetInt(key, defaultValue);
        }

        public static bool Get(string key, bool defaultValue)
        {
            return Store.GetBoolean(key, defaultValue);
        }

        public static void Set(string key, string value)
        {
            Store.Edit().PutString(key, value).Commit();
        }

        public static void Set(string key, int value)
        {
            Store.Edit().PutInt(key, value).Commit();
        }

        public static void Set(string key, bool value)
        {
            Store.Edit().PutBoolean(key, value).Commit();
        }

        public static void Remove(string key)
        {
            Store.Edit().Remove(key).Commit();
        }

        public static void Clear()
        {
            Store.Edit().Clear().Commit();
        }

        private static ISharedPreferences Store
        {
            get { return Application.Context.GetSharedPreferences(DefaultName, FileCreationMode.Private); }
        }
    }
}

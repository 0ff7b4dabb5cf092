/*
 * Stores string settings in Android SharedPreferences. It uses a named preferences file when a
 * group name is given and the app's default file otherwise. One static lock is shared by every
 * instance, so all reads and edits through this class are serialized, whatever the group. Writes
 * use Apply.
 */
using System;
using Android.App;
using Android.Content;
using Android.Preferences;
using Ixritec.ApplicationLayer.Core;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Android
{
  class ApplicationSettings : IApplicationSettings
  {
    /// <summary>
    /// Static, so instances with different group names still exclude each other.
    /// </summary>
    private static readonly object locker = new object();

    private readonly string sharedName;

    internal ApplicationSettings() { sharedName = null; }

    internal ApplicationSettings(string groupName) { sharedName = groupName; }

    public void SetSettingAsString(string key, string value)
    {
      lock (locker)
      {
        using (var sharedPreferences = GetSharedPreferences(sharedName))
        {
          using (var editor = sharedPreferences.Edit())
          {
            // Passing null deletes the key instead of storing a null value.
            if (value == null)
            {
              editor.Remove(key);
            }
            else
            {
              editor.PutString(key, value);
            }
            // Apply updates the in-memory preferences at once and writes to disk in the
            // background.
            editor.Apply();
          }
        }
      }
    }

    public IEnumerable<string> GetSettingKeysStartingOn(string prefix)
    {
      lock (locker)
      {
        using (var sharedPreferences = GetSharedPreferences(sharedName))
        {
          IDictionary<string, object> settings = sharedPreferences.All;
          // The Where filter is deferred: it runs when the caller enumerates, after the lock is
          // released and the preferences object is disposed.
          return settings == null ?
            Enumerable.Empty<string>() :
            settings.Keys.Where(x => x.StartsWith(prefix));
        }
      }
    }

    public string GetSettingAsString(string key)
    {
      lock (locker)
      {
        string result = null;
        using (var sharedPreferences = GetSharedPreferences(sharedName))
        {
          // Returns null when the key is absent.
          result = sharedPreferences.GetString(key, null);
        }
        return result;
      }
    }

    public void DiscardSetting(string key)
    {
      lock (locker)
      {
        using (var sharedPreferences = GetSharedPreferences(sharedName))
        {
          using (var editor = sharedPreferences.Edit())
          {
            editor.Remove(key).Apply();
          }
        }
      }
    }

    static ISharedPreferences GetSharedPreferences(string sharedName)
    {
      Context context = Application.Context;
      // A null, empty or whitespace-only group name falls back to the default preferences file.
      if (!string.IsNullOrWhiteSpace(sharedName))
      {
        return context.GetSharedPreferences(sharedName, FileCreationMode.Private);
      }

      return PreferenceManager.GetDefaultSharedPreferences(context);
    }
  }
}

using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// String key-value store for settings.
    /// </summary>
    public interface IApplicationSettings
    {
        void SetSettingAsString(string key, string value);

        /// <summary>
        /// Returns all setting keys starting with 'prefix' that should be non-empty.
        /// </summary>
        /// <param name="prefix"></param>
        /// <exception cref="System.ArgumentNullException"/>
        /// <returns></returns>
        IEnumerable<string> GetSettingKeysStartingOn(string prefix);
        /// <summary>
        /// Reads the string stored under the key.
        /// </summary>
        string GetSettingAsString(string key);

        /// <summary>
        /// Removes the key, so later prefix queries no longer list it.
        /// </summary>
        void DiscardSetting(string key);
    }
}

/*
 * Gives each identifier a persistent color from a fixed palette, stored in application settings
 * under the key '<prefix>_<id>'. A new identifier takes the palette entry after the last one
 * handed out, wrapping to the start. That choice is saved both for the identifier and as the
 * prefix's last-used color, so assignments rotate across calls and sessions. Stored identifiers
 * can be listed by key prefix and discarded one by one or all together.
 */
namespace Ixritec.ApplicationLayer.Core.ColorPalettes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class ApplicationSettingsColorRepository
    {
        #region Fields and Properties
        private const string LastUsedColor = "lastColorUsed";

        private readonly IApplicationSettings _applicationSettings;
        private readonly string _objectPrefix;
        private readonly ColorPalette[] _availableColors;
        private readonly ColorToApplicationSettingStringConverter _colorToApplicationSettingsConverter;
        #endregion
        #region Construction
        public ApplicationSettingsColorRepository(IApplicationSettings applicationSettings, string objectPrefix, ColorPalette[] availableColors)
        {
            this._applicationSettings = applicationSettings;
            this._objectPrefix = objectPrefix;
            this._availableColors = availableColors;
            this._colorToApplicationSettingsConverter = new ColorToApplicationSettingStringConverter();
        }
        #endregion
            #region Methods
        public ColorPalette GetColor(string uniqueIdentifier)
        {
            ColorPalette color;
            // A stored color wins; only an empty or whitespace setting triggers a new assignment.
            var storedColorStr = this._applicationSettings.GetSettingAsString(this.GetIdentifierWithPrefix(uniqueIdentifier));
            if (!string.IsNullOrWhiteSpace(storedColorStr))
            {
                color = this._colorToApplicationSettingsConverter.GetColorType(storedColorStr);
            }
            else
            {
                color = this.GetNextColor(this._applicationSettings.GetSettingAsString(this.GetLastUsedColorIdentifier()));
                var storedColor = this._colorToApplicationSettingsConverter.GetColorType(color);
                this._applicationSettings.SetSettingAsString(this.GetIdentifierWithPrefix(uniqueIdentifier), storedColor);
                // Saving the last-used color here is what makes the next new identifier get the
                // following palette entry.
                this._applicationSettings.SetSettingAsString(this.GetLastUsedColorIdentifier(), storedColor);
            }

            return color;
        }

        public IEnumerable<string> GetCurrentlyStoredUniqueIdentifiers()
        {
            // Strips the prefix and its underscore: with prefix 'col', key 'col_42' gives
            // Substring(4, 2), which is '42'.
            return this._applicationSettings.GetSettingKeysStartingOn(this._objectPrefix).Select(key => key.Substring(this._objectPrefix.Length + 1, key.Length - (this._objectPrefix.Length + 1)));
        }

        public void DiscardSetting(string uniqueIdentifier)
        {
            this._applicationSettings.DiscardSetting(this.GetIdentifierWithPrefix(uniqueIdentifier));
        }

        private ColorPalette GetNextColor(string lastColorUsed)
        {
            // Requires at least one palette entry; with no last-used color, the first one is
            // chosen.
            var nextColor = this._availableColors[0];
            if (!string.IsNullOrWhiteSpace(lastColorUsed))
            {
                var indexLastColorUsed = Array.IndexOf(this._availableColors, this._colorToApplicationSettingsConverter.GetColorType(lastColorUsed));
                // With four colors, a last index of 1 gives 2, 3 wraps to 0, and an unknown color
                // (IndexOf -1) gives 0.
                nextColor = this._availableColors[(indexLastColorUsed < (this._availableColors.Count() - 1)) ? indexLastColorUsed + 1 : 0];
            }

            return nextColor;
        }

        private string GetIdentifierWithPrefix(string uniqueIdentifier)
        {
            return string.Format("{0}_{1}", this._objectPrefix, uniqueIdentifier);
        }

        private string GetLastUsedColorIdentifier()
        {
            // The last-used key puts the prefix after the fixed name, e.g. 'lastColorUsed_col'.
            return string.Format("{0}_{1}", LastUsedColor, this._objectPrefix);
        }

        #endregion

        internal void DiscardAllSetting()
        {
            var identifiers = this.GetCurrentlyStoredUniqueIdentifiers();
            foreach (var identifier in identifiers)
                this.DiscardSetting(identifier);

            this._applicationSettings.DiscardSetting(this.GetLastUsedColorIdentifier());
        }
    }
}

using System;
using Ixritec.ApplicationLayer.Core.Barcodes;

namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// Device-wide settings of the document screens, kept in their own settings group. Unset or
    /// empty values give the defaults (the first scanner mode, no hardware keyboard entry).
    /// </summary>
    internal class GlobalSettings
    {
        private const string GlobalSettingsGroup = "GlobalSettings";
        private const string BarcodeScannerModeKey = "BarcodeScannerMode";
        private const string IsAllowedHwKeyboardToEnterQtyForOrdersKey = "IsAllowedHwKeyboardToEnterQtyForOrders";
        private static readonly Lazy<GlobalSettings> CurrentInstance = new Lazy<GlobalSettings>(() => new GlobalSettings(ApplicationSessionContext.Instance.ApplicationSettingsFactory));
        private readonly IApplicationSettings _applicationSettings;

        private GlobalSettings(IApplicationSettingsFactory applicationSettingsFactory)
        {
            _applicationSettings = applicationSettingsFactory.CreateWithGroup(GlobalSettingsGroup);
        }

        internal static GlobalSettings Current => CurrentInstance.Value;

        /// <summary>
        /// The stored value is the mode's name; a name that is not a mode gives the default.
        /// </summary>
        internal BarcodeScannerMode GetBarcodeScannerMode()
        {
            Enum.TryParse(_applicationSettings.GetSettingAsString(BarcodeScannerModeKey), out BarcodeScannerMode result);
            return result;
        }

        internal bool GetIsAllowedHwKeyboardToEnterQtyForOrders()
        {
            bool.TryParse(_applicationSettings.GetSettingAsString(IsAllowedHwKeyboardToEnterQtyForOrdersKey), out bool result);
            return result;
        }
    }
}

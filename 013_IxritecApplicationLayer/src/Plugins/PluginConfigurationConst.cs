/*
 * Names of the files, XML elements and attributes that PluginConfiguration and Plugin look up in
 * each plugin folder.
 */
namespace Ixritec.ApplicationLayer.Plugins
{
    class PluginConfigurationConst
    {
        /// <summary>
        /// XPath-style path selecting the root Plugin element of the configuration file.
        /// </summary>
        internal const string PluginElementPath = "/Plugin";
        internal const string PluginConfigurationXmlName = "PluginConfiguration.xml";
        internal const string PluginDisplayNameElement = "DisplayName";
        internal const string PluginLocalizationsElement = "Localizations";
        internal const string PluginPackageFamilyNameAttribute = "PackageFamilyName";
        internal const string PluginProtocolNameAttribute = "ProtocolName";
        /// <summary>
        /// The same text is read as a root attribute in the older, Dashboard-only form and as a
        /// child element name inside FrontendLaunchAvailabilities.
        /// </summary>
        internal const string PluginFrontendLaunchAvailabilityAttribute = "FrontendLaunchAvailability";
        internal const string PluginFrontendLaunchAvailabilitiesElement = "FrontendLaunchAvailabilities";
        internal const string PluginFrontendLaunchAvailabilityElement = "FrontendLaunchAvailability";
        /// <summary>
        /// Place and Time values must match ModulePlaceAvailability and ModuleTimeAvailability
        /// member names exactly.
        /// </summary>
        internal const string PluginFrontendLaunchAvailabilityPlaceAttribute = "Place";
        internal const string PluginFrontendLaunchAvailabilityTimeAttribute = "Time";
        internal const string PluginFrontendLaunchAvailabilityIndexAttribute = "Index";
        internal const string LocalizationLanguageCultureNameAttribute = "LanguageCultureName";
        internal const string PluginTextAttribute = "Text";
        /// <summary>
        /// Looked up directly in each plugin's own folder; a missing icon is allowed.
        /// </summary>
        internal const string PluginIconName = "icon.png";
        internal const string PluginDbScriptsFileName = "pluginDBScripts.sql";

    }
}

/*
 * Finds plugins by scanning each subfolder of the plugins folder for a configuration XML file. For
 * every folder that has one, it parses the availability entries, the display name and the package
 * and protocol attributes, then builds a Plugin. The resulting list is cached in _plugins on the
 * first successful scan, and both getters reuse it. GetPluginsAsync filters by time availability,
 * while GetAllPluginsAsync returns everything. Lookups into the XML use the names in
 * PluginConfigurationConst.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.VisitModules;
using Ixritec.BusinessLayer.Infrastructure;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.Xml;

namespace Ixritec.ApplicationLayer.Plugins
{
    class PluginConfiguration
    {
        private readonly IFolder _pluginsFolder;
        private readonly XmlDocumentFactory _xmlDocumentFactory;

        /// <summary>
        /// Null until InitializationPluginsAsync completes a scan; after that it is never
        /// rescanned.
        /// </summary>
        private List<Plugin> _plugins;

        internal PluginConfiguration(IFolder pluginsFolder)
        {
            this._pluginsFolder = pluginsFolder;

            this._xmlDocumentFactory = new XmlDocumentFactory();
        }

        internal IFolder PluginsFolder
        {
            get { return this._pluginsFolder; }
        }

        internal async Task<CollectionPresenter<Plugin>> GetPluginsAsync(ModuleTimeAvailability timeAvailability)
        {
           await this.InitializationPluginsAsync().ConfigureAwait(false);


            // Keeps exact matches plus plugins available at any time; a request for OnActivity,
            // for example, returns both OnActivity and AnyTime plugins.
            var pluginsByAvailability = this._plugins.Where(x => x.Availability == timeAvailability || x.Availability == ModuleTimeAvailability.AnyTime).ToList();

            return new CollectionPresenter<Plugin>(pluginsByAvailability);
        }

        internal async Task<CollectionPresenter<Plugin>> GetAllPluginsAsync()
        {
            await this.InitializationPluginsAsync().ConfigureAwait(false);


            // Unfiltered, so plugins whose availability is None are included here.
            return new CollectionPresenter<Plugin>(this._plugins);
        }

        private async Task InitializationPluginsAsync()
        {
            // Runs the scan until one completes; the list is assigned only after the whole scan, so
            // a concurrent or failed scan never exposes a partial list.
            if (this._plugins == null)
            {
                var plugins = new List<Plugin>();

                var pluginFolders = await this._pluginsFolder.GetFoldersAsync().ConfigureAwait(false);
                // Each subfolder is treated as one candidate plugin; a folder without a
                // configuration file is skipped silently.
                foreach (var pluginFolder in pluginFolders)
                {
                    var pluginConfigurationFile = await pluginFolder.TryGetFileAsync(PluginConfigurationConst.PluginConfigurationXmlName).ConfigureAwait(false);

                    if (pluginConfigurationFile != null)
                    {
                        var rawXmlConfiguration = await CreateXmlConfigurationAsync(pluginConfigurationFile).ConfigureAwait(false);
                        var xmlDocument = this._xmlDocumentFactory.Create(rawXmlConfiguration);

                        var pluginNode = xmlDocument.SelectSingleNode(PluginConfigurationConst.PluginElementPath);

                        // Every enum member is listed so that attribute text can be matched
                        // against member names with ToString, which is an exact, case-sensitive
                        // comparison.
                        var availabilityTimesForFilter = Enum.GetValues(typeof(ModuleTimeAvailability)).Cast<ModuleTimeAvailability>().ToList();
                        var availabilityPlacesForFilter = Enum.GetValues(typeof(ModulePlaceAvailability)).Cast<ModulePlaceAvailability>().ToList();
                        var pluginAvailabilitiesNode = pluginNode.ChildNodes.FirstOrDefault(x => x.Id == PluginConfigurationConst.PluginFrontendLaunchAvailabilitiesElement);
                        var fromAvailabilitiesPluginAvailabilityArgs = new List<PluginAvailabilityArg>();
                        if (pluginAvailabilitiesNode != null)
                        {
                            foreach (var availabilityNode in pluginAvailabilitiesNode.ChildNodes.Where(x => x.Id == PluginConfigurationConst.PluginFrontendLaunchAvailabilityElement))
                            {
                                // Starts at -1 so a missing or unparsable Index attribute still
                                // ends up as -1.
                                var index = -1;

                                var hasAvailabilityNodeIndex = availabilityNode.TryGetAttributeByName(PluginConfigurationConst.PluginFrontendLaunchAvailabilityIndexAttribute, out var availabilityNodeIndex);
                                var isAvailabilityIndexParsed = false;

                                if (hasAvailabilityNodeIndex)
                                {
                                    isAvailabilityIndexParsed = int.TryParse(availabilityNodeIndex.Value, out index);
                                }

                                var pluginAvailabilityArg = new PluginAvailabilityArg
                                {
                                    AvailabilityPlace = availabilityPlacesForFilter.First(x => x.ToString() == availabilityNode.GetAtributeStringValue(PluginConfigurationConst.PluginFrontendLaunchAvailabilityPlaceAttribute)),
                                    AvailabilityTime = availabilityTimesForFilter.First(x => x.ToString() == availabilityNode.GetAtributeStringValue(PluginConfigurationConst.PluginFrontendLaunchAvailabilityTimeAttribute)),
                                    Index = isAvailabilityIndexParsed ? index : -1
                                };

                                fromAvailabilitiesPluginAvailabilityArgs.Add(pluginAvailabilityArg);
                            }
                        }

                        // get availability times for plugin from FrontendLaunchAvailability xml attribute (For backward compatibility) where in Availabilities is only old module availability DashBoard
                        if (pluginNode.TryGetAttributeByName(PluginConfigurationConst.PluginFrontendLaunchAvailabilityAttribute, out var availabilityAttribute))
                        {
                            // FirstOrDefault means an unknown time name gives the enum's default
                            // value rather than throwing, unlike the Place and Time lookups above.
                            var availability = availabilityTimesForFilter.FirstOrDefault(x => x.ToString() == pluginNode.GetAtributeStringValue(PluginConfigurationConst.PluginFrontendLaunchAvailabilityAttribute));
                            var dashboardAvailabilityPluginArg = new PluginAvailabilityArg
                            {
                                AvailabilityPlace = ModulePlaceAvailability.Dashboard,
                                AvailabilityTime = availability
                            };

                            // Added after the entries from the element list, so a plugin can have
                            // both the element-based entries and this attribute-based Dashboard
                            // entry.
                            fromAvailabilitiesPluginAvailabilityArgs.Add(dashboardAvailabilityPluginArg);
                        }


                        var pluginName = this.GetPluginName(pluginNode);
                        var pluginPackageFamilyName =  pluginNode.GetAtributeStringValue(PluginConfigurationConst.PluginPackageFamilyNameAttribute);

                        var iconFile = await this.GetIconFileAsync(pluginFolder).ConfigureAwait(false);

                        // The protocol name gets a trailing colon, for example "foo" becomes
                        // "foo:", and the same string also goes to the base Module.
                        var plugin = new Plugin(pluginName, pluginPackageFamilyName, 
                            (pluginNode.GetAtributeStringValue(PluginConfigurationConst.PluginProtocolNameAttribute) + ":"), iconFile, fromAvailabilitiesPluginAvailabilityArgs, pluginFolder);

                        plugins.Add(plugin);
                    }
                }

                // Assigned only after every folder has been processed.
                this._plugins = plugins;
            }
        }

        private async Task<string> CreateXmlConfigurationAsync(IFile pluginConfigurationFile)
        {
            using (var pluginConfigurationStream = await pluginConfigurationFile.OpenStreamForReadAsync().ConfigureAwait(false))
            using (var streamReader = new StreamReader(pluginConfigurationStream))
            {
                return await streamReader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Requires a DisplayName child, because First throws when it is absent. A localization is
        /// chosen by comparing its culture name with the current culture name in lowercase; if none
        /// matches, or there are no localizations, the DisplayName element's own Text attribute is
        /// used.
        /// </summary>
        private string GetPluginName(IXmlNodeElement pluginElement)
        {
            string pluginName = null;
            var displayNameElement = pluginElement.ChildNodes.First(x => x.Id == PluginConfigurationConst.PluginDisplayNameElement);

            var localizations = displayNameElement.ChildNodes.FirstOrDefault(x => x.Id == PluginConfigurationConst.PluginLocalizationsElement);
            if (localizations != null)
            {
                var localization = localizations.ChildNodes.FirstOrDefault(x => x.GetAtributeStringValue(PluginConfigurationConst.LocalizationLanguageCultureNameAttribute).ToLower() == CurrentCulture.Instance.Get().Name.ToLower());

                if (localization != null)
                {
                    pluginName = localization.GetAtributeStringValue(PluginConfigurationConst.PluginTextAttribute);
                }
            }

            if (pluginName == null)
            {
                pluginName = displayNameElement.GetAtributeStringValue(PluginConfigurationConst.PluginTextAttribute);
            }

            return pluginName;
        }

        /// <summary>
        /// Returns null when the folder is null or has no icon file.
        /// </summary>
        private async Task<IFile> GetIconFileAsync(IFolder pluginFolder)
        {
            IFile file = null;

            if (pluginFolder != null)
            {
                var iconFile = await pluginFolder.TryGetFileAsync(PluginConfigurationConst.PluginIconName).ConfigureAwait(false);

                if (iconFile != null)
                {
                    file = iconFile;
                }
            }

            return file;
        }
    }
}

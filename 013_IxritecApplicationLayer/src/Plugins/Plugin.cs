/*
 * Represents an external application that the dashboard can launch as a module. Its launch times
 * come from availability arguments; only the Dashboard-place entries are reduced to a single
 * ModuleTimeAvailability for the base Module. The plugin's database script is read lazily from its
 * folder and cached after the first successful read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.VisitModules;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Plugins
{
    public class Plugin: Module
    {
        private readonly IFolder _pluginFolder;
        /// <summary>
        /// Null until GetDbScriptAsync has read the script file successfully; that text is then
        /// cached.
        /// </summary>
        private string _dbScripts;

        /// <summary>
        /// URI for activation of external application (protocol in android)
        /// </summary>
        public string ProtocolName { get; }

        /// <summary>
        /// Package identification in operating system (windows, android,...)
        /// it is used for check wheter application described by module is installed and can be run
        /// </summary>
        public string PackageFamilyName { get; }

        public IFile IconFile { get; }

        public List<PluginAvailabilityArg> AvailabilityArgs { get; }

        /// <summary>
        /// pluginAvailabilityArgs must be non-null, because the static helper calls Where on it
        /// before the body runs; a null iconFile passes a null icon path to the base.
        /// </summary>
        internal Plugin(string name,  string packageFamilyName, string protocolName, IFile iconFile,
            List<PluginAvailabilityArg> pluginAvailabilityArgs, IFolder pluginFolder)
            : base(ModuleType.Plugin, name, iconFile?.Path, protocolName, GetModuleTimeAvailabilityForDashboard(pluginAvailabilityArgs))
        {
            this.ProtocolName = protocolName;
            _pluginFolder = pluginFolder;
            this.PackageFamilyName = packageFamilyName;
            this.IconFile = iconFile;
            this.AvailabilityArgs = pluginAvailabilityArgs;
        }

        /// <summary>
        /// Returns null when there is no folder or the script file is missing; since nothing is
        /// cached then, each later call searches the folder again.
        /// </summary>
        internal async Task<string> GetDbScriptAsync()
        {
            if (_dbScripts == null && _pluginFolder != null)
            {
                var dbScripts = await _pluginFolder.TryGetFileAsync(PluginConfigurationConst.PluginDbScriptsFileName).ConfigureAwait(false);

                if (dbScripts != null)
                {
                    using (var pluginStream = await dbScripts.OpenStreamForReadAsync().ConfigureAwait(false))
                    using (var streamReader = new StreamReader(pluginStream))
                    {
                        this._dbScripts = await streamReader.ReadToEndAsync().ConfigureAwait(false);
                    }
                }
            }

            return this._dbScripts;
        }

        /// <summary>
        /// Combines all Dashboard entries into one value. For example, Dashboard times of
        /// OnActivity and OutsideOfActivity give AnyTime, OnActivity alone gives OnActivity, and no
        /// Dashboard entries give None. Entries for other places are ignored.
        /// </summary>
        private static ModuleTimeAvailability GetModuleTimeAvailabilityForDashboard(List<PluginAvailabilityArg> availabilityArgs)
        {
            var availability = ModuleTimeAvailability.None;
            var availabilities = availabilityArgs.Where(x => x.AvailabilityPlace == ModulePlaceAvailability.Dashboard)
                .Select(x => x.AvailabilityTime).ToList();

            if (availabilities.Count > 0)
            {
                // Any single AnyTime entry, or both specific times together, count as available at
                // any time.
                if (availabilities.Contains(ModuleTimeAvailability.AnyTime) || (availabilities.Contains(ModuleTimeAvailability.OnActivity) && availabilities.Contains(ModuleTimeAvailability.OutsideOfActivity)))
                {
                    availability = ModuleTimeAvailability.AnyTime;
                }
                else if (availabilities.Contains(ModuleTimeAvailability.OnActivity))
                {
                    availability = ModuleTimeAvailability.OnActivity;
                }
                else if (availabilities.Contains(ModuleTimeAvailability.OutsideOfActivity))
                {
                    availability = ModuleTimeAvailability.OutsideOfActivity;
                }
            }

            return availability;
        }
    }

    public class PluginAvailabilityArg
    {
        public ModuleTimeAvailability AvailabilityTime { get; set; }

        public ModulePlaceAvailability AvailabilityPlace { get; set; }

        /// <summary>
        /// The order given in the configuration; PluginConfiguration stores -1 when the Index
        /// attribute is missing or not an integer.
        /// </summary>
        public int Index { get; set; }
    }
}

using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Plugins;
using Ixritec.BusinessLayer.Activities;
using DalleZo.Core.Implementations;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Activity step visual item that represents external link launch.
    /// </summary>
    public class ActivityStepWithExternalLink : ActivityStepWithCommand
    {
        internal ActivityStepWithExternalLink(Ixritec.BusinessLayer.Activities.ActivityStepWithCommand activityStep, CustomerActivity customerActivity)
            : base(activityStep, customerActivity) { }

        /// <summary>
        /// Gets the relative URI that should be launched. Loads and parses the activity step parameter.
        /// All values defined in <see cref="ExternalLinkMacros"/> will be replaced with its true values.
        /// Adds the access key to the query string when the link refers to a known plugin.
        /// </summary>
        /// <returns>The relative URI that should be launched.</returns>
        public async Task<Uri> GetUriToLaunchAsync()
        {
            // Macros are replaced in a local copy. The stored parameter, which
            // GetReferencedPluginAsync reads, keeps its macros.
            string resultingUri = _activityStepWithCommand.Parameter;

            var customer = await CustomerActivity.GetCustomerAsync();
            resultingUri = resultingUri.Replace(ExternalLinkMacros.CustomerRealIdMacro, customer.Id);
            resultingUri = resultingUri.Replace(ExternalLinkMacros.UserRealIdMacro, ApplicationSessionContext.Instance.CurrentUser.Id);


            string key = await ApplicationSessionContext.Instance.DbKeyProvider.GetActualKeyAsync();
            Plugin pluginRepresentingActivityStepParameter = await GetReferencedPluginAsync();

            Uri resultingLaunchUri;
            // Only an absolute URI is accepted. Any other text leaves resultingLaunchUri null, and
            // null is returned.
            Uri.TryCreate(resultingUri, UriKind.Absolute, out resultingLaunchUri);

            // The access key is added only when the link's scheme names a known plugin and the key
            // is not blank.
            if (resultingLaunchUri != null && !string.IsNullOrWhiteSpace(key) && pluginRepresentingActivityStepParameter != null)
            {
                resultingLaunchUri = resultingLaunchUri.AddParameter("accessKey", key);
            }

            return resultingLaunchUri;
        }


        /// <summary>
        /// Gets the plugin referenced in the parameter, the prefix of the parameter is matched with available plugin definitions. Null if none.
        /// </summary>
        /// <returns>The plugin referenced in the parameter, the prefix of the parameter is matched with available plugin definitions. Null if none.</returns>
        public async Task<Plugin> GetReferencedPluginAsync()
        {
            Plugin result = null;
            // Without plugin configuration, no plugin can match and the result is null.
            if (ApplicationSessionContext.Instance.ApplicationModulesManager.PluginConfiguration != null)
            {
                var plugins = await ApplicationSessionContext.Instance.ApplicationModulesManager.PluginConfiguration.GetAllPluginsAsync();
                string protocolName = GetProtocolFromUri();
                foreach (var plugin in plugins)
                {
                    // The first plugin whose ProtocolName equals the scheme with its colon wins.
                    if (plugin.ProtocolName == protocolName)
                    {
                        result = plugin;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the text before the first ':' plus the colon, e.g. "crm:open?id=1" gives "crm:".
        /// Without a colon, the whole parameter plus ":" is returned.
        /// </summary>
        private string GetProtocolFromUri() => _activityStepWithCommand.Parameter.Split(':')[0] + ":";
    }
}

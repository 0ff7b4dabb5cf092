/*
 * Builds the launch argument for an external-application step from its JSON parameter. The iOS
 * value is chosen on iPad or iPhone and the Windows value on Win. Every other platform, an empty
 * parameter, or JSON that fails to parse gives an empty string. In the chosen value, each
 * "%CustomerID%" is replaced with the activity customer's Id.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Activity step visual item that represents external application launch.
    /// </summary>
    public class ActivityStepWithExternalApplication : ActivityStepWithCommand
    {
        /// <summary>
        /// Matched exactly, so differently cased text is left in place.
        /// </summary>
        private const string CustomerIdMacro = "%CustomerID%";

        internal ActivityStepWithExternalApplication(Ixritec.BusinessLayer.Activities.ActivityStepWithCommand activityStepWithCommand, CustomerActivity customerActivity) : base(activityStepWithCommand, customerActivity) { }

        /// <summary>
        /// Gets the parameter to launch activity. Loads and parses the activity parameter. If the parameter is empty then this method returns empty string.
        /// </summary>
        /// <returns>The parameter to launch activity.</returns>
        public async Task<string> GetParameterToLaunchActivityAsync()
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(_activityStepWithCommand.Parameter))
            {
                string platformParam = string.Empty;
                ActivityStepExternalApplicationParameter param;
                try
                {
                    // Parse errors are swallowed by the catch below; platformParam keeps its empty
                    // initial value, so the method then returns an empty string.
                    param = JsonConvert.DeserializeObject<ActivityStepExternalApplicationParameter>(_activityStepWithCommand.Parameter);
                    var platform = ApplicationSessionContext.Instance.PlatformType;
                    if (platform == PlatformType.iPad || platform == PlatformType.iPhone)
                    {
                        // The null-conditional operator covers JSON that deserializes to null,
                        // which also leads to an empty result.
                        platformParam = param?.iOS;
                    }
                    else if (platform == PlatformType.Win)
                    {
                        platformParam = param?.Windows;
                    }
                    else
                    {
                        platformParam = string.Empty;
                    }
                }
                catch (Exception)
                {
                    param = null;
                }

                if (!string.IsNullOrEmpty(platformParam))
                {
                    var customer = await CustomerActivity.GetCustomerAsync();
                    result = platformParam.Replace(CustomerIdMacro, customer.Id);
                }
            }
            return result;
        }
    }
}

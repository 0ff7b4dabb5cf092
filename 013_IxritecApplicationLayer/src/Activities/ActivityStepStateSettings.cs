/*
 * Keeps per-activity "collapsed" states of activity step groups and steps in a dedicated
 * application-settings group. Each entry's key is "activityStepGroup_{activityId}_{itemKey}" and
 * its value is "{defaultState}_{actualState}". The public-facing methods read and write single
 * entries through SaveStateToSettings and GetStateFromSettings.
 * UpdateActivityStepRelatedObjectStatesAsync reconciles the stored entries with the current user's
 * scheduled customer activities. It drops entries for activities that no longer load and for steps
 * or groups that no longer exist, and it refreshes the remaining entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Helper class that stores and reads information about "show more/less detail" state in activity steps.
    /// </summary>
    internal class ActivityStepStateSettings
    {
        /// <summary>
        /// First segment of every stored key, so keys can be split on '_' with the activity id at
        /// index 1 and the item key at index 2.
        /// </summary>
        private const string ActivityStepsGroupCollapsedSettingsPrefix = "activityStepGroup";


        /// <summary>
        /// Settings store scoped to the "ActivityStepsGroupCollapsedSettings" group; all keys built
        /// here live only inside that group.
        /// </summary>
        private readonly IApplicationSettings _applicationSettings;
        private static ActivityStepStateSettings _instance;
        /// <summary>
        /// Lazily created on first access, so ApplicationSessionContext and its settings factory
        /// must already be set up by then.
        /// </summary>
        internal static ActivityStepStateSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ActivityStepStateSettings();
                }
                return _instance;
            }
        }

        private ActivityStepStateSettings()
        {
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("ActivityStepsGroupCollapsedSettings");
        }


        // Format applicable for Group, Availability, Compliance
        internal string FormatGroupKey(int itemId)
        {
            // Example: group id 42 gives "G42". The result contains no '_', which keeps the
            // three-part key layout intact.
            return $"G{itemId}";
        }

        // Format applicable for Sale and Stock
        internal string FormatStepKey(int itemId)
        {
            // Example: step id 7 gives "S7", so step and group keys with the same number never
            // collide.
            return $"S{itemId}";
        }


        /// <summary>
        /// Stores both the default and the user's current state, so a later default change can be
        /// detected in UpdateActivityStepStateInSettings.
        /// </summary>
        internal void SaveActivityStepRelatedObjectState(CustomerActivity customerActivity, ICollapsableActivityStepItem activityStep, bool defaultState, bool actualState)
        {
            SaveStateToSettings(customerActivity.ActivityInternalId.Value, activityStep.Key, defaultState, actualState);
        }

        /// <summary>
        /// Returns (default, actual), or null when nothing is stored yet for this step.
        /// </summary>
        internal Tuple<bool, bool> GetActivityStepRelatedObjectState(CustomerActivity customerActivity, ICollapsableActivityStepItem activityStep)
        {
            return GetStateFromSettings(customerActivity.ActivityInternalId.Value, activityStep.Key);
        }

        /// <summary>
        /// Groups have no meaningful default, so false is always stored in the default slot.
        /// </summary>
        internal void SaveActivityStepGroupState(CustomerActivity customerActivity, ICollapsableActivityStepItem activityStepGroup, bool actualState)
        {
            SaveStateToSettings(customerActivity.ActivityInternalId.Value, activityStepGroup.Key, false, actualState);
        }

        internal bool GetActivityStepGroupState(CustomerActivity customerActivity, ICollapsableActivityStepItem activityStepGroup)
        {
            // A missing entry is created as "False_False" and read back, so a group with no stored
            // state reports false and has an entry afterwards.
            var result = GetStateFromSettings(customerActivity.ActivityInternalId.Value, activityStepGroup.Key);
            if (result == null)
            {
                SaveStateToSettings(customerActivity.ActivityInternalId.Value, activityStepGroup.Key, false, false);
                result = GetStateFromSettings(customerActivity.ActivityInternalId.Value, activityStepGroup.Key);
            }
            return result.Item2;
        }

        internal void ClearActivityStepRelatedObjectStatesSettings(CustomerActivity customerActivity)
        {
            // Remove all states from settings for active activity
            foreach (var key in _applicationSettings.GetSettingKeysStartingOn($"{ActivityStepsGroupCollapsedSettingsPrefix}_{customerActivity.CustomerActivityBl.ActivityInternalId}_"))
            {
                _applicationSettings.DiscardSetting(key);
            }
        }


        /// <summary>
        /// Runs the reconciliation through CustomTaskScheduler so the loading and settings writes
        /// happen off the caller's flow.
        /// </summary>
        internal async Task UpdateActivityStepRelatedObjectStatesAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                var activities = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                var filterBuilder = new ActivityCollectionFilterBuilder();
                filterBuilder.FilterCustomerActivites();
                // Only scheduled customer activities count as still present; any activity outside
                // this filter has all its entries removed below.
                filterBuilder.FilterActivitiesWithStatuses(new[] { BusinessLayer.Activities.ActivityStatus.Scheduled });
                activities.LoadItems(filterBuilder);

                // Ids come from every stored key, one per key, so an activity with several entries
                // is listed several times.
                foreach (int activityId in GetAllActivitiesFromSettings())
                {
                    var activity = activities.GetActivity(activityId);
                    // If we were able to get activity for given id, update the settings (mostly doing update of steps in settings)
                    if (activity != null)
                    {
                        // Returns every group and step key the activity currently has; this list
                        // decides which stored entries survive.
                        var allSettingsForActivityFromDatabase = UpdateActivityStepStateInSettings(activity);
                        // Remove unused steps from settings (steps that converted from being visible to hidden)
                        RemoveUnusedActivityStepSettings(activityId, allSettingsForActivityFromDatabase);
                    }
                    // If activity doesn't exist (probably doesn't have enabled status or filtered out in some other way) remove it from settings
                    else
                    {
                        // We are not able to get activity, this means we should remove all settings for activity :(
                        RemoveActivityStepSettingsForActivity(activityId);
                    }
                }
            });
        }


        private void SaveStateToSettings(int customerActivityId, string activityStepKey, bool defaultState, bool actualState)
        {
            // bool formatting produces "True"/"False", which bool.Parse reads back in
            // GetStateFromSettings.
            _applicationSettings.SetSettingAsString($"{ActivityStepsGroupCollapsedSettingsPrefix}_{customerActivityId}_{activityStepKey}", $"{defaultState}_{actualState}");
        }

        private Tuple<bool, bool> GetStateFromSettings(int customerActivityId, string activityStepKey)
        {
            Tuple<bool, bool> result = null;
            var settingsString = _applicationSettings.GetSettingAsString($"{ActivityStepsGroupCollapsedSettingsPrefix}_{customerActivityId}_{activityStepKey}");
            // Empty or whitespace values count as missing and yield null rather than a parse
            // error.
            if (!string.IsNullOrWhiteSpace(settingsString))
            {
                var parts = settingsString.Split('_');
                // Example: "True_False" becomes (true, false); Item1 is the default and Item2 the
                // actual state.
                result = new Tuple<bool, bool>(bool.Parse(parts[0]), bool.Parse(parts[1]));
            }
            return result;
        }

        private IEnumerable<int> GetAllActivitiesFromSettings()
        {
            var result = new List<int>();
            var settings = _applicationSettings.GetSettingKeysStartingOn($"{ActivityStepsGroupCollapsedSettingsPrefix}");
            foreach (var setting in settings)
            {
                var parts = setting.Split('_');
                // Example: key "activityStepGroup_15_G3" splits into three parts and yields 15.
                result.Add(Convert.ToInt32(parts[1]));
            }

            return result;
        }

        private List<string> GetAllActivityStepSettingsForActivity(int activityId)
        {
            var result = new List<string>();
            var settings = _applicationSettings.GetSettingKeysStartingOn($"{ActivityStepsGroupCollapsedSettingsPrefix}_{activityId}");
            foreach (var setting in settings)
            {
                var parts = setting.Split('_');
                // Collects only the item key part, e.g. "G3" or "S7", for comparison with the keys
                // built from the database.
                result.Add(parts[2]);
            }
            return result;
        }

        private void RemoveActivityStepSettingsForActivity(int activityId)
        {
            // The trailing '_' restricts the match to this exact id, so removing activity 1 leaves
            // keys of activity 12 untouched.
            foreach (var setting in _applicationSettings.GetSettingKeysStartingOn($"{ActivityStepsGroupCollapsedSettingsPrefix}_{activityId}_"))
            {
                _applicationSettings.DiscardSetting(setting);
            }
        }

        private void RemoveActivityStepFromSettings(int activityId, string activityStepKey)
        {
            foreach (var setting in _applicationSettings.GetSettingKeysStartingOn($"{ActivityStepsGroupCollapsedSettingsPrefix}_{activityId}_{activityStepKey}"))
            {
                _applicationSettings.DiscardSetting(setting);
            }
        }

        private void RemoveUnusedActivityStepSettings(int activityId, List<string> allSettingsForActivityFromDatabase)
        {
            var actitityStepStatesFromSettings = GetAllActivityStepSettingsForActivity(activityId);
            // Except yields each stored key absent from the database list once, even if it appears
            // more than once.
            foreach (var settingToRemove in actitityStepStatesFromSettings.Except(allSettingsForActivityFromDatabase))
            {
                RemoveActivityStepFromSettings(activityId, settingToRemove);
            }
        }

        private List<string> UpdateActivityStepStateInSettings(BusinessLayer.Activities.Activity activity)
        {
            // The cast assumes the loaded activity is a customer activity, which matches the
            // FilterCustomerActivites filter used when loading.
            var groups = ((Ixritec.BusinessLayer.Activities.CustomerActivity)activity).ActivityStepGroups;
            groups.LoadItems();

            var result = new List<string>();
            foreach (var group in groups)
            {     
                // Every group's stored state is reset to "False_False" on each reconciliation,
                // discarding any collapse the user set on a group.
                SaveStateToSettings(activity.ActivityInternalId.Value, FormatGroupKey(group.ActivityStepGroupInternalId), false, false);
                result.Add(FormatGroupKey(group.ActivityStepGroupInternalId));

                group.ActivitySteps.LoadItems();
                // Step keys are collected whether or not an entry exists for them, so existing
                // step entries are kept by RemoveUnusedActivityStepSettings.
                result.AddRange(group.ActivitySteps.Select(step => FormatStepKey(step.ActivityStepInternalId)));

                foreach (var step in group.ActivitySteps)
                {
                    var stateSettings = GetStateFromSettings(activity.ActivityInternalId.Value, FormatStepKey(step.ActivityStepInternalId));
                    // Only existing entries whose stored default differs from the step's
                    // IsCollapsed are rewritten; steps without an entry get none.
                    if (stateSettings != null && stateSettings.Item1 != step.IsCollapsed)
                    {
                        // Example: stored "False_True" with IsCollapsed true becomes "True_True",
                        // so a changed default overrides the user's earlier choice.
                        SaveStateToSettings(activity.ActivityInternalId.Value, FormatStepKey(step.ActivityStepInternalId),
                            step.IsCollapsed, step.IsCollapsed);
                    }
                }
            }
            return result;
        }
    }

}

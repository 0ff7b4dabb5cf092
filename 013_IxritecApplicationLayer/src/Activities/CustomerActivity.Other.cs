/*
 * Private helpers of the customer activity. They clear per-activity settings and saved sales
 * folder data, test whether a step assignment's linked object has an active deployment, decide
 * whether a step is hidden, and collect unanswered form and monitoring definitions. The two
 * collecting methods fill a dictionary keyed by definition id inside work run through
 * CustomTaskScheduler. They read that dictionary only after the await, so the returned list holds
 * everything both passes added. Several helpers rely on ActivityInternalId, CustomerActivityBl and
 * CustomerActivityWrapper from the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Users;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Tasks;
using TaskPriority = Ixritec.BusinessLayer.Tasks.TaskPriority;
using Ixritec.ApplicationLayer.Users;
using FlexCel.Core;
using Azure.AI.FormRecognizer.DocumentAnalysis;

namespace Ixritec.ApplicationLayer.Activities
{
    public partial class CustomerActivity: Activity
	{
        #region other

        /// <summary>
        /// Discards every setting stored for this activity in two groups, steps marked as to-do and
        /// steps completed, so no step state is kept for the activity afterwards.
        /// </summary>
        private void ClearApplicationSettings()
        {
            var applicationSettingsMarked= ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup(ActivityStep.ActivityStepMarkedAsTodoSettingsPrefix);
            // Every key is "{id}_...", and the trailing '_' keeps activity 12 from matching the
            // keys of activity 123.
            var markedSettings= applicationSettingsMarked.GetSettingKeysStartingOn($"{ActivityInternalId}_").ToList();
            // The keys were copied with ToList, so the loop enumerates that list while settings
            // are being discarded.
            foreach (var setting in markedSettings)
            {
                applicationSettingsMarked.DiscardSetting(setting);
            }

            // Same steps for the completed group, using the same "{id}_" key prefix.
            var applicationSettingsCompleted = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup(ActivityStep.ActivityStepCompletedSettingsPrefix);
            var completedSettings = applicationSettingsCompleted.GetSettingKeysStartingOn($"{ActivityInternalId}_").ToList();
            foreach (var setting in completedSettings)
            {
                applicationSettingsCompleted.DiscardSetting(setting);
            }
        }

        /// <summary>
        /// Returns true only when the assignment's form, monitoring, task or booking sheet has a
        /// non-null active deployment id; tasks have one extra case. Any other assignment type
        /// stays false. Each cast is chosen by Type alone, so it relies on Type matching the
        /// runtime class.
        /// </summary>
        private bool IsDeployed(ActivityStepAssignment activityStepAssignment)
        {
            var result = false;
            if (activityStepAssignment.Type == ActivityStepAssignmentType.Form)
            {
                var form = (ActivityStepAssignmentOfTypeForm)activityStepAssignment;
                result = form.Form.ActiveDeploymentInternalId != null;
            }
            else if (activityStepAssignment.Type == ActivityStepAssignmentType.Monitoring)
            {
                var monitoring = (ActivityStepAssignmentOfTypeMonitoring)activityStepAssignment;
                result = monitoring.Monitoring.ActiveDeploymentInternalId != null;
            }
            else if (activityStepAssignment.Type == ActivityStepAssignmentType.Task)
            {
                var task = (ActivityStepAssignmentOfTypeTask)activityStepAssignment;
                // A low-priority task counts as live even without an active deployment,
                // presumably because it needs no answer.
                result = task.Task.ActiveDeploymentInternalId != null ||
                         task.Task.Priority == TaskPriority.Low;
            }
            else if (activityStepAssignment.Type == ActivityStepAssignmentType.BookingSheet)
            {
                var bookingSheet = (ActivityStepAssignmentOfTypeBookingSheet)activityStepAssignment;
                result = bookingSheet.BookingSheet.ActiveDeploymentInternalId != null;
            }

            return result;

        }
        /// <summary>
        /// Collects form definitions that are enabled and not answered on this activity. The first
        /// pass also requires them to be deployed; when withMandatory is true, a second pass adds
        /// the mandatory ones. The filters used are deployment, enabled state, mandatory flag and
        /// answer state on this activity.
        /// </summary>
        private async System.Threading.Tasks.Task<List<Forms.FormDefinition>> GetNotFilledHighPriorityFormsAsync(bool withMandatory)
        {
            var definitions = new Dictionary<int, Forms.FormDefinition>();
            // The dictionary is filled inside the scheduled work and read only after this await
            // completes.
            await CustomTaskScheduler.Schedule(() =>
                {
                    var highPrioDefinitions = CustomerActivityWrapper.Customer.GetFormDefinitions(CustomerActivityBl);
                    var highFilterBuilder = new FormDefinitionCollectionFilterBuilder();
                    highFilterBuilder.FilterDeployedForms();
                    highFilterBuilder.FilterOnlyEnabledForms();
                    highFilterBuilder.FilterFormsNotAnsweredOnActivity(CustomerActivityBl);
                    highPrioDefinitions.LoadItems(highFilterBuilder);
                    foreach (var formDefinition in highPrioDefinitions)
                    {
                        // Add throws on a repeated key, so this pass relies on each definition id
                        // appearing once in the loaded collection.
                        definitions.Add(formDefinition.FormDefinitionInternalId,
                            new Forms.FormDefinition(formDefinition));
                    }

                    if (withMandatory)
                    {
                        var filterBuilder = new FormDefinitionCollectionFilterBuilder();
                        filterBuilder.FilterOnlyMandatoryForms();
                        filterBuilder.FilterOnlyEnabledForms();
                        filterBuilder.FilterFormsNotAnsweredOnActivity(CustomerActivityBl);
                        highPrioDefinitions.LoadItems(filterBuilder);
                        foreach (var formDefinition in highPrioDefinitions)
                        {
                            // A form that is both deployed and mandatory, say id 7, was added in
                            // the first pass and is skipped here, so the list holds it once.
                            if (!definitions.ContainsKey(formDefinition.FormDefinitionInternalId))
                            {
                                definitions.Add(formDefinition.FormDefinitionInternalId, new Forms.FormDefinition(formDefinition));
                            }
                        }
                    }

                }
                );
            // The order follows Dictionary.Values, which the framework does not specify, so
            // callers should not rely on it.
            return definitions.Values.ToList();
        }


        /// <summary>
        /// Monitoring counterpart of the form method. It makes the same two passes, keeps one entry
        /// per MonitoringDefinitionInternalId, and builds each wrapper with the current customer.
        /// </summary>
        private async System.Threading.Tasks.Task<List<Monitorings.MonitoringDefinition>> GetNotFilledHighPriorityMonitoringsAsync(bool withMandatory)
        {
            var definitions = new Dictionary<int, Monitorings.MonitoringDefinition>();
            await CustomTaskScheduler.Schedule(() =>
                {
                    var highPrioDefinitions = CustomerActivityWrapper.Customer.GetAvailableMonitorings(CustomerActivityBl);
                    var highFilterBuilder = new MonitoringDefinitionCollectionFilterBuilder();
                    highFilterBuilder.FilterOnlyDeployedMonitorings();
                    highFilterBuilder.FilterOnlyEnabledMonitorings();
                    highFilterBuilder.FilterMonintoringsNotAnsweredOnActivity(CustomerActivityBl);
                    highPrioDefinitions.LoadItems(highFilterBuilder);
                    foreach (var monitoringDefinition in highPrioDefinitions)
                    {
                        definitions.Add(monitoringDefinition.MonitoringDefinitionInternalId, new Monitorings.MonitoringDefinition(monitoringDefinition, CustomerActivityWrapper.Customer));
                    }
                    if (withMandatory)
                    {
                        var filterBuilder = new MonitoringDefinitionCollectionFilterBuilder();
                        filterBuilder.FilterOnlyMandatoryMonintorings();
                        filterBuilder.FilterOnlyEnabledMonitorings();
                        filterBuilder.FilterMonintoringsNotAnsweredOnActivity(CustomerActivityBl);
                        highPrioDefinitions.LoadItems(filterBuilder);
                        foreach (var monitoringDefinition in highPrioDefinitions)
                        {
                            // As with forms, an id already added by the deployed pass is not added
                            // again.
                            if (!definitions.ContainsKey(monitoringDefinition.MonitoringDefinitionInternalId))
                            {
                                definitions.Add(monitoringDefinition.MonitoringDefinitionInternalId, new Monitorings.MonitoringDefinition(monitoringDefinition, CustomerActivityWrapper.Customer));
                            }
                        }
                    }
                });

            return definitions.Values.ToList();
        }


        /// <summary>
        /// A step is hidden only when it is flagged hidden-if-no-linked-objects and its deployed
        /// children, recommendations and children are all empty. Any single non-empty list keeps it
        /// visible.
        /// </summary>
        private bool IsActivityStepHidden(ActivityStepWithChildren newActivityStep)
        {
            return newActivityStep.BlActivityStepWithCommand.IsHiddenIfNoLinkedObjects &&
                   newActivityStep.DeployedChildrenActivitySteps.Count == 0 &&
                   newActivityStep.RecommendationActivitySteps.Count == 0 &&
                   newActivityStep.ChildrenActivitySteps.Count == 0;
        }

        /// <summary>
        /// Removes the saved data on the current activity through both sales folder presenters,
        /// each built for the current session user.
        /// </summary>
        private void ClearSalesFolderData()
        {
            var salesFolderPresenter =
                              new Ixritec.ApplicationLayer.SalesFolder.SalesFolderPresenter(ApplicationSessionContext.Instance.CurrentUser);
            salesFolderPresenter.RemoveSavedDataOnCurrentActivity();

            var ocbSalesFolderPresenter =
                              new Ixritec.ApplicationLayer.SalesFolder.OcbSalesFolderPresenter(ApplicationSessionContext.Instance.CurrentUser);
            ocbSalesFolderPresenter.RemoveSavedDataOnCurrentActivity();
        }

        #endregion
    }
}

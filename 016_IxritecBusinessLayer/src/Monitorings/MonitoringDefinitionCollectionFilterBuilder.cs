/*
 * Collects optional SQL conditions for monitoring definition queries. Each public method adds one
 * Filter with its fragment and any parameters, and the builder is then passed to
 * MonitoringDefinitionCollection.LoadItems. Every fragment begins with "and" and refers to the
 * MonitoringDef alias of that collection's query. Some fragments use @availableAtVisit, @appType
 * or @customerId, which the builder does not supply and which the collection's constructors
 * declare.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using System;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringDefinitionCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyDigitalMerchandisingMonitoringsStatement =
@"
         and MonitoringDef.MTD_DigitalMerchandising = 1 ";
        /// <summary>
        /// FilterMonintoringWithQuestions replaces %MACROQUESTIONTYPE% with a comma-separated list
        /// of answer-type integers. A definition matches when at least one of its MonitoringDefRow
        /// rows has one of those MTDR_AnsType values.
        /// </summary>
        private const string OnlyMonitoringsWithQuestionsStatement =
@"
         and exists (select 1 
                       from MonitoringDefRow
                      where MonitoringDefRow.MTD_ID = MonitoringDef.MTD_ID
                        and MonitoringDefRow.MTDR_AnsType in (%MACROQUESTIONTYPE%)  
                    )";
        private const string OnlyMandatoryMonintoringsStatement =
@"
           and (         ((MTD_AvailableAt <> @availableAtVisit and MTD_AvailableAt is not null) and MonitoringDef.MTD_Mandatory = 1)
                      or ((MTD_AvailableAt = @availableAtVisit or MTD_AvailableAt is null) and MonitoringDef.MTD_HIDDENINLIST = 0 and MonitoringDef.MTD_Mandatory = 1)
                      or ((MTD_AvailableAt = @availableAtVisit or MTD_AvailableAt is null) and MonitoringDef.MTD_HIDDENINLIST = 1 and exists (select 1 from MonitoringAppointmentTypeAssignment
                                                                                        where MonitoringDef.MTD_ID = MonitoringAppointmentTypeAssignment.MTD_ID
                                                                                          and MonitoringAppointmentTypeAssignment.APP_Type = @appType
                                                                                          and MonitoringAppointmentTypeAssignment.MATA_Mandatory = 1)
                     )
             )";
        private const string OnlyNotAnsweredMonintoringsOnActivityStatement =
@"
         and not exists (select 1 
                           from MonitoringAns
                          where MonitoringAns.MTD_ID = MonitoringDef.MTD_ID
                            and MonitoringAns.APP_ID = @filterActivityId
                        )";
        private const string OnlyAnsweredMonintoringsOnActivityStatement =
@"
         and exists (select 1 
                       from MonitoringAns
                      where MonitoringAns.MTD_ID = MonitoringDef.MTD_ID
                        and MonitoringAns.APP_ID = @filterActivityId
                    )";
        private const string OnlyMonitoringsAssignedToSalesTeamStatement =
@"
         and MonitoringDef.ST_ID = @salesTeamId";

        private const string OnlyMonitoringsAssignableOnFeStatement =
@"
         and MonitoringDef.MTD_AssignableOnFE = 1";
        private const string MacroQuestionTypeStatement = "%MACROQUESTIONTYPE%";

        private const string OnlyDeployedMonitoringsStatement =
  @"
         and exists (select 1 
                      from ActiveDeployment 
                    where MonitoringDef.MTD_ID = ActiveDeployment.MTD_ID
                    and ActiveDeployment.CUS_ID = @customerId
                    and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTime))
                         or (ActiveDeployment.AD_ValidTill is NULL))
                    and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTime))
                         or (ActiveDeployment.AD_ValidFrom is NULL)
                        ))";

        private const string OnlyEnabledMonitoringsStatement =
@"
         and MonitoringDef.MTD_Enabled = 1";
        /// <summary>
        /// Drops any definition that has at least one AppointmentStepAssignment row.
        /// </summary>
        private const string OnlyMonitoringsNotAssignedToActivityStepsStatement =
@"
         and not exists ( select 1
                        from AppointmentStepAssignment
                       where AppointmentStepAssignment.MTD_ID = MonitoringDef.MTD_ID)";

        public void FilterDigitalMerchandisingMonitoringOnly()
        {
            AddFilter(new Filter(OnlyDigitalMerchandisingMonitoringsStatement));
        }

        /// <summary>
        /// Joins both enum lists as integers into one list, and either argument may be null. For
        /// values 2 and 5 the text is "2,5,", and removing the trailing comma gives "in (2,5)".
        /// When both lists are null or empty, "1 = 2" is added so no definition matches, instead of
        /// producing an empty "in ()".
        /// </summary>
        public void FilterMonintoringWithQuestions(IEnumerable<MonitoringQuestionDataType> monitoringQuestionDataTypes,
                                                         IEnumerable<MonitoringCategoryQuestionDataType> monitoringCategoryQuestionDataTypes)
        {
            string monitoringQuestionDataTypesCollection = string.Empty;
            if (monitoringQuestionDataTypes != null)
            {
                foreach (var macroQuestionType in monitoringQuestionDataTypes) { monitoringQuestionDataTypesCollection = monitoringQuestionDataTypesCollection + (int)macroQuestionType + ","; } 
            }
            if (monitoringCategoryQuestionDataTypes != null)
            {
                foreach (var monitoringCategoryQuestionType in monitoringCategoryQuestionDataTypes) { monitoringQuestionDataTypesCollection = monitoringQuestionDataTypesCollection + (int)monitoringCategoryQuestionType + ","; } 
            }

            if (monitoringQuestionDataTypesCollection != string.Empty)
            {
                AddFilter(new Filter(OnlyMonitoringsWithQuestionsStatement.Replace(MacroQuestionTypeStatement, monitoringQuestionDataTypesCollection.Remove(monitoringQuestionDataTypesCollection.Length - 1))));
            }
            else
            {
                AddFilter(new Filter(" and (1 = 2) "));
            }
        }

        public void FilterOnlyMandatoryMonintorings()
        {
            AddFilter(new Filter(OnlyMandatoryMonintoringsStatement));
        }

        public void FilterMonintoringsNotAnsweredOnActivity(CustomerActivity activity)
        {
            AddFilter(new Filter(OnlyNotAnsweredMonintoringsOnActivityStatement,
                      new DbIntParameter("filterActivityId", activity.GetActivityInternalId())));
        }
        public void FilterMonintoringsAnsweredOnActivity(CustomerActivity activity)
        {
            AddFilter(new Filter(OnlyAnsweredMonintoringsOnActivityStatement,
                      new DbIntParameter("filterActivityId", activity.GetActivityInternalId())));
        }

        public void FilterMonitoringsForSalesTeam(SalesTeam salesTeam)
        {
            AddFilter(new Filter(OnlyMonitoringsAssignedToSalesTeamStatement,
                                 new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId)));
        }

        public void FilterMonitoringsAssignableOnFe()
        {
            AddFilter(new Filter(OnlyMonitoringsAssignableOnFeStatement));
        }

        /// <summary>
        /// The filter text comes from FullTextSearchMonitoringDefinition and is tied to
        /// MonitoringDef.MTD_ID.
        /// </summary>
        public void FilterMonitoringsUsingFulltext(string searchText)
        {
            FullTextSearchMonitoringDefinition fullTextSearchMonitoringDefinition = new FullTextSearchMonitoringDefinition();

            AddFilter(fullTextSearchMonitoringDefinition.GetFilter(searchText, "MonitoringDef.MTD_ID"));
        }

        /// <summary>
        /// The deployment window is checked against the time read when this method is called, not
        /// when the query runs.
        /// </summary>
        public void FilterOnlyDeployedMonitorings()
        {
            AddFilter(new Filter(OnlyDeployedMonitoringsStatement,
                      new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));
        }

        public void FilterOnlyEnabledMonitorings()
        {
            AddFilter(new Filter(OnlyEnabledMonitoringsStatement));
        }

        public void FilterOnlyMonitoringsNotAssignedToActivitySteps()
        {
            AddFilter(new Filter(OnlyMonitoringsNotAssignedToActivityStepsStatement));
        }
    }
}

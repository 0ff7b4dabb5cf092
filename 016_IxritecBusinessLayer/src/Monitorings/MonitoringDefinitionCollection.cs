/*
 * Loads monitoring definitions (MonitoringDef rows keyed by MTD_ID) through the base collection.
 * Its query is built from fixed SQL fragments and named parameters chosen by one of two
 * constructors. The activity constructor always filters by the current time and by the activity's
 * customer, user and type. The customer/user constructor adds each restriction only when its
 * argument is given. Callers then call a LoadItems overload, which first turns sort enums into
 * sort descriptions and can apply filters from MonitoringDefinitionCollectionFilterBuilder. Load
 * then builds each item from either the activity or the customer and user, depending on which
 * constructor ran.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringDefinitionCollection : BusinessObjectCollection<int, MonitoringDefinition>
    {
        private const string NotMonitoringsLinkedToTask =
@"
               and (monitoringdef.MTD_AvailableAt is null or monitoringdef.MTD_AvailableAt <> @availableAtTask)";

        private const string OnlyMonitoringStatement =
    @" AND
             (   (date(MonitoringDef.MTD_TILL) >= date(@validAtDateTime))
              or 
                 (MonitoringDef.MTD_TILL is NULL))
         and (   (date(MonitoringDef.MTD_FROM) <= date(@validAtDateTime))
              or 
                 (MonitoringDef.MTD_FROM is NULL))";
        private const string OnlyCustomerStatement =
@"
         and (   (MonitoringDef.GRP_IDCUS in (select CusGroup.GRP_ID 
                                                from CusGroup
                                                join GroupDefinition 
                                                  on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                               where CUS_ID = @customerId
                                                 and (@validAtDateTime is NULL or Coalesce(date(GroupDefinition.GRP_From), date(@validAtDateTime)) <= date(@validAtDateTime)) 
                                                 and (@validAtDateTime is NULL or Coalesce(date(GroupDefinition.GRP_Till), date(@validAtDateTime)) >= date(@validAtDateTime))))
              or (MonitoringDef.GRP_IDCUS is NULL))";
        private const string OnlyMonitoringDefinitionSTStatement =
@"
         and  Exists (select 1 from CustomerST
                        join User_TabST
                           on User_tabST.ST_ID = CustomerST.ST_ID
                              and User_tabST.Usr_id = @userId
                       where CustomerST.ST_ID = MonitoringDef.ST_ID
                              and CustomerST.Cus_id = @customerId)";

        /// <summary>
        /// Shifting MTD_Flags right by six and taking the remainder by two reads bit 6, so rows
        /// with that bit set are dropped.
        /// </summary>
        private const string OnlyNonSystemMonitoringStatement =
@"
         and ((MonitoringDef.MTD_Flags >> 6) % 2) != 1";

        /// <summary>
        /// Drops definitions tied to a route or to a route group.
        /// </summary>
        private const string OnlyNotAssignedToRoute =
@"
         and MonitoringDef.ROU_ID is NULL
         and MonitoringDef.GRP_IDRoute is NULL";

        private const string OnlyAvailableAtStatement =
@"
               and monitoringdef.MTD_AvailableAt = @onlyAvailableAt";

        private const string OnlyIsNotHiddenMonitoringForActivityStatement =
@"
         and (   MonitoringDef.MTD_HiddenInList  = 0
              or (
                       MonitoringDef.MTD_HiddenInList  = 1
                   and exists (select 1 from MonitoringAppointmentTypeAssignment
                               where MonitoringDef.MTD_ID = MonitoringAppointmentTypeAssignment.MTD_ID
                                 and MonitoringAppointmentTypeAssignment.APP_Type = @appType)
                  )
             )";

        private const string MandatoryMonitoringCaseStatement =
@"
         case when (MonitoringDef.MTD_AvailableAt = @availableAtVisit or MonitoringDef.MTD_AvailableAt is null) and MonitoringDef.MTD_HIDDENINLIST = 1
              then exists (select 1 from MonitoringAppointmentTypeAssignment
                           where MonitoringDef.MTD_ID = MonitoringAppointmentTypeAssignment.MTD_ID
                             and MonitoringAppointmentTypeAssignment.APP_Type = @appType
                             and MonitoringAppointmentTypeAssignment.MATA_Mandatory = 1)
              else MonitoringDef.MTD_Mandatory
         end";
        private const string OnlyVisibleMonitoringForActivityTypeStatement =
    @"
         and (   MonitoringDef.MTD_HiddenInList = 0
              or (
                       MonitoringDef.MTD_HiddenInList = 1
                   and (exists (select 1 from MonitoringAppointmentTypeAssignment
                               where MonitoringDef.MTD_ID = MonitoringAppointmentTypeAssignment.MTD_ID
                                 and MonitoringAppointmentTypeAssignment.APP_Type = @appType)
                        or (exists (select 1
                                      from AppointmentStepAssignment AppointmentStepAssignment
                                      join AppointmentStep AppointmentStep on AppointmentStepAssignment.AS_ID = AppointmentStep.AS_ID
                                      join AppointmentStepGroup AppointmentStepGroup on AppointmentStep.ASG_ID = AppointmentStepGroup.ASG_ID
                                      join AppointmentSubtype AppointmentSubtype on AppointmentStepGroup.AST_ID = AppointmentSubtype.AST_ID
                                     where AppointmentStepAssignment.MTD_ID = MonitoringDef.MTD_ID
                                       and AppointmentSubtype.APP_TYPE = @appType))
                       )
                  )
             )";
        internal MonitoringDefinitionCollection(CustomerActivity activity, bool monitoringsLinkedToTask, bool onlyVisibleMonitorings)
                    : base("MTD_ID", "MonitoringDef",
              OnlyMonitoringStatement + OnlyCustomerStatement + OnlyNonSystemMonitoringStatement + OnlyMonitoringDefinitionSTStatement + OnlyNotAssignedToRoute,
              new DbDateParameter("validAtDateTime", CurrentDateTime.Instance.Get()),
              new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
              new DbIntParameter("userId", activity.UserInternalId),
              new DbStringParameter("availableAtVisit", MonitoringAvailableAtToDbValueConverter.GetDbIdentifier(MonitoringAvailableAt.Visit), true),
              new DbIntParameter("appType", activity.Type.CodelistItemInternalId))
        {
            // Definitions driven by a task are excluded unless monitoringsLinkedToTask is true.
            if (!monitoringsLinkedToTask)
            {
                AddDefaultCondition(NotMonitoringsLinkedToTask,
                                    new DbStringParameter("availableAtTask", MonitoringAvailableAtToDbValueConverter.GetDbIdentifier(MonitoringAvailableAt.DrivenByTask), true));
            }

            if (onlyVisibleMonitorings)
            {
                AddDefaultCondition(OnlyIsNotHiddenMonitoringForActivityStatement);
            }

            // Customer stays null and Activity is set, which makes Load build each definition from
            // the activity.
            Customer = null;
            Activity = activity;
            User = activity.User;
        }

        /// <summary>
        /// Only the route and availability conditions are fixed; the customer, activity-type and
        /// date conditions are added below only when their arguments are present. user must not be
        /// null, while a null customer or activityType passes a null parameter value.
        /// </summary>
        internal MonitoringDefinitionCollection(Customer customer, User user, MonitoringAvailableAt onlyAvailableAt, CodelistItem activityType = null, DateTime? validAt = null)
            : base("MTD_ID", "MonitoringDef",
              OnlyNotAssignedToRoute + OnlyAvailableAtStatement,
              new DbDateParameter("validAtDateTime", validAt),
              new DbIntParameter("customerId", customer?.CustomerInternalId),
              new DbIntParameter("userId", user.UserInternalId),
              new DbStringParameter("onlyAvailableAt", MonitoringAvailableAtToDbValueConverter.GetDbIdentifier(onlyAvailableAt), true),
              new DbStringParameter("availableAtVisit", MonitoringAvailableAtToDbValueConverter.GetDbIdentifier(MonitoringAvailableAt.Visit), true),
              new DbIntParameter("appType", activityType?.CodelistItemInternalId))
        {

            // The customer and ST conditions use @customerId, so they are added only when a
            // customer exists. Without one, definitions of every customer group and ST remain.
            if (customer != null)
            {
                AddDefaultCondition(OnlyCustomerStatement);
                AddDefaultCondition(OnlyMonitoringDefinitionSTStatement);
            }

            if (activityType != null)
            {
                AddDefaultCondition(OnlyVisibleMonitoringForActivityTypeStatement);
            }

            // Without validAt, MTD_FROM/MTD_TILL are not checked, and the customer-group dates are
            // skipped through the "@validAtDateTime is NULL" clause.
            if (validAt.HasValue)
            {
                AddDefaultCondition(OnlyMonitoringStatement);
            }

            // Activity is null here, so Load passes Customer and User to each definition.
            Customer = customer;
            Activity = null;
            User = user;
        }

        internal CustomerActivity Activity { get; }
        private Customer Customer { get; }
        private User User { get; }

        public MonitoringDefinition GetMonitoringDefinition(int monitoringDefinitionInternalId)
        {
            return GetObjectByInternalId(monitoringDefinitionInternalId);
        }

        public MonitoringDefinition GetMonitoringDefinitionAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Sets the order before loading; with no sortings, an empty order list is handed to the
        /// base.
        /// </summary>
        public IEnumerable<int> LoadItems(params MonitoringDefinitionSorting[] sortings)
        {
            SetItemsOrder(sortings);
            return base.LoadItems();
        }

        /// <summary>
        /// Hides the base filter overload so the sort order is set before the builder's filters are
        /// used to load.
        /// </summary>
        public new IEnumerable<int> LoadItems(MonitoringDefinitionCollectionFilterBuilder
                                                monitoringDefinitionCollectionFilterBuilder,
                                                    params MonitoringDefinitionSorting[] sortings)
        {
            SetItemsOrder(sortings);
            return base.LoadItems(monitoringDefinitionCollectionFilterBuilder);
        }

        /// <summary>
        /// The constructor that ran decides which context each loaded MonitoringDefinition
        /// receives: the activity alone, or the customer and user.
        /// </summary>
        protected override MonitoringDefinition Load(int primaryKey)
        {
            if (Activity == null)
            {
                return new MonitoringDefinition(primaryKey, Customer, User);
            }
            else
            {
                return new MonitoringDefinition(primaryKey, Activity, null);
            }
        }

        /// <summary>
        /// Maps each sorting to a column or expression, keeping the array order; a value with no
        /// branch here is skipped. Name sorts use MTD_Name, mandatory sorts use the CASE expression
        /// above, and sequence sorts by MonitoringDef.MTD_ID ascending.
        /// </summary>
        private void SetItemsOrder(params MonitoringDefinitionSorting[] sortings)
        {
            List<SortingDescription> sortingDescription = new List<SortingDescription>();
            foreach (MonitoringDefinitionSorting sorting in sortings)
            {
                if (sorting == MonitoringDefinitionSorting.MonitoringDefinitionNameAscending)
                {
                    sortingDescription.Add(new SortingDescription("MTD_Name", SortingDirection.Ascending));
                }
                else if (sorting == MonitoringDefinitionSorting.MonitoringDefinitionNameDescending)
                {
                    sortingDescription.Add(new SortingDescription("MTD_Name", SortingDirection.Descending));
                }
                else if (sorting == MonitoringDefinitionSorting.MonitoringDefinitionMandatoryForActivityAscending)
                {
                    sortingDescription.Add(new SortingDescription(MandatoryMonitoringCaseStatement, SortingDirection.Ascending));
                }
                else if (sorting == MonitoringDefinitionSorting.MonitoringDefinitionMandatoryForActivityDescending)
                {
                    sortingDescription.Add(new SortingDescription(MandatoryMonitoringCaseStatement, SortingDirection.Descending));
                }
                else if (sorting == MonitoringDefinitionSorting.MonitoringDefinitionSequence)
                {
                    sortingDescription.Add(new SortingDescription("MonitoringDef.MTD_ID", SortingDirection.Ascending));
                }

            }
            SetItemsOrder(sortingDescription);
        }
    }
}

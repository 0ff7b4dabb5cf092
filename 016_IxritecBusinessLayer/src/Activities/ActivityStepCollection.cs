/*
 * Loads and holds the activity steps of one step group for a customer activity, keyed by
 * AppointmentStep.AS_ID and ordered by AS_SeqNo ascending. The constructor gives the base
 * collection the table, the key column, a fixed condition and its parameters. That condition
 * limits rows to the given group and to steps whose AS_CMD is NULL or one of the command values
 * listed in the query. Each id the base loads becomes an ActivityStepWithCommand that shares the
 * collection's activity. LoadItems lets an ActivityStepCollectionFilterBuilder add filters that
 * depend on that activity before loading.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Activities
{
    public class ActivityStepCollection : BusinessObjectCollection<int, ActivityStepWithCommand>
    {
        private const string OnlyActivityStepGroupDefaultCondition = @" AND
         ASG_ID = @activityStepGroupId";

        /// <summary>
        /// Whitelist of step commands: a step is kept when AS_CMD is NULL or equals one of these
        /// parameters, and any other command value is left out of the collection. Adding a step
        /// type needs an OR line here and a parameter of the same name in the constructor, since
        /// each placeholder must be bound.
        /// </summary>
        private const string OnlySupportedActivityStepTypesCondition = @" AND
         (   AS_CMD is NULL 
          OR AS_CMD = @cmdCreateNewOrder
          OR AS_CMD = @cmdTradeAssetAudit
          OR AS_CMD = @cmdTradeAssetList
          OR AS_CMD = @cmdCreateNewCompensation
          OR AS_CMD = @cmdCustomersList
          OR AS_CMD = @cmdProductList
          OR AS_CMD = @cmdNoticeList
          OR AS_CMD = @cmdOrdersList
          OR AS_CMD = @cmdFormsList
          OR AS_CMD = @cmdCompensationsList
          OR AS_CMD = @cmdActivityList
          OR AS_CMD = @cmdExpensesList
          OR AS_CMD = @cmdMonitoringsList
          OR AS_CMD = @cmdReceivablesList
          OR AS_CMD = @cmdTasksList
          OR AS_CMD = @cmdActivityFinish
          OR AS_CMD = @cmdContactPersonList
          OR AS_CMD = @cmdObjectivesList
          OR AS_CMD = @cmdActivityNotes
          OR AS_CMD = @cmdCampaignList
          OR AS_CMD = @cmdPlanogramList
          OR AS_CMD = @cmdSalesFolderList
          OR AS_CMD = @cmdActivityHistoryList
          OR AS_CMD = @cmdCustomerGenInfo
          OR AS_CMD = @cmdLocationList
          OR AS_CMD = @cmdTakeAuditPhotos
          OR AS_CMD = @cmdSalesTargetsList
          OR AS_CMD = @cmdBookingSheetsList
          OR AS_CMD = @cmdChecklistItem
          OR AS_CMD = @cmdOutgoingPaymentsList
          OR AS_CMD = @externalLink
          OR AS_CMD = @nothingToDo
          OR AS_CMD = @externalApplication)";

        /// <summary>
        /// Passed to every loaded step and to the filter builder, so they all refer to the same
        /// activity.
        /// </summary>
        private readonly CustomerActivity _activity;

        internal ActivityStepCollection(int activityStepGroupInternalId, CustomerActivity activity) : base("AppointmentStep.AS_ID"
                                                                                                         , "AppointmentStep"
                                                                                                         , OnlyActivityStepGroupDefaultCondition + OnlySupportedActivityStepTypesCondition
                                                                                                         , new DbIntParameter("activityStepGroupId", activityStepGroupInternalId)
                                                                                                         , new DbIntParameter("cmdCreateNewOrder", (int)ActivityStepType.CreateNewOrder)
                                                                                                         , new DbIntParameter("cmdTradeAssetAudit", (int)ActivityStepType.TradeAssetAudit)
                                                                                                         , new DbIntParameter("cmdTradeAssetList", (int)ActivityStepType.TradeAssetList)
                                                                                                         , new DbIntParameter("cmdCreateNewCompensation", (int)ActivityStepType.CreateNewCompensation)
                                                                                                         , new DbIntParameter("cmdCustomersList", (int)ActivityStepType.CustomerDetails)
                                                                                                         , new DbIntParameter("cmdProductList", (int)ActivityStepType.ProductsList)
                                                                                                         , new DbIntParameter("cmdNoticeList", (int)ActivityStepType.NoticesList)
                                                                                                         , new DbIntParameter("cmdOrdersList", (int)ActivityStepType.OrdersList)
                                                                                                         , new DbIntParameter("cmdFormsList", (int)ActivityStepType.FormsList)
                                                                                                         , new DbIntParameter("cmdCompensationsList", (int)ActivityStepType.CompensationsList)
                                                                                                         , new DbIntParameter("cmdActivityList", (int)ActivityStepType.ActivitiesList)
                                                                                                         , new DbIntParameter("cmdExpensesList", (int)ActivityStepType.ExpensesList)
                                                                                                         , new DbIntParameter("cmdMonitoringsList", (int)ActivityStepType.MonitoringsList)
                                                                                                         , new DbIntParameter("cmdReceivablesList", (int)ActivityStepType.ReceivablesList)
                                                                                                         , new DbIntParameter("cmdTasksList", (int)ActivityStepType.TasksList)
                                                                                                         , new DbIntParameter("cmdActivityFinish", (int)ActivityStepType.ActivityFinish)
                                                                                                         , new DbIntParameter("cmdContactPersonList", (int)ActivityStepType.ContactsList)
                                                                                                         , new DbIntParameter("cmdObjectivesList", (int)ActivityStepType.ObjectivesList)
                                                                                                         , new DbIntParameter("cmdActivityNotes", (int)ActivityStepType.ActivityNotes)
                                                                                                         , new DbIntParameter("cmdCampaignList", (int)ActivityStepType.CampaignsList)
                                                                                                         , new DbIntParameter("cmdPlanogramList", (int)ActivityStepType.PlanogramsList)
                                                                                                         , new DbIntParameter("cmdSalesFolderList", (int)ActivityStepType.SalesFolderDocumentsList)
                                                                                                         , new DbIntParameter("cmdActivityHistoryList", (int)ActivityStepType.HistoricalActivitiesList)
                                                                                                         , new DbIntParameter("cmdCustomerGenInfo", (int)ActivityStepType.CustomerGenInfo)
                                                                                                         , new DbIntParameter("cmdLocationList", (int)ActivityStepType.LocationList)
                                                                                                         , new DbIntParameter("cmdTakeAuditPhotos", (int)ActivityStepType.TakeAuditPhotos)
                                                                                                         , new DbIntParameter("cmdSalesTargetsList", (int)ActivityStepType.TargetsList)
                                                                                                         , new DbIntParameter("cmdBookingSheetsList", (int)ActivityStepType.BookingSheetsList)
                                                                                                         , new DbIntParameter("cmdChecklistItem", (int)ActivityStepType.ChecklistItem)
                                                                                                         , new DbIntParameter("cmdOutgoingPaymentsList", (int)ActivityStepType.OutgoingPaymentsList)
                                                                                                         , new DbIntParameter("externalLink", (int)ActivityStepType.ExternalLink)
                                                                                                         , new DbIntParameter("nothingToDo", (int)ActivityStepType.NothingToDo)
                                                                                                         , new DbIntParameter("externalApplication", (int)ActivityStepType.ExternalApplication))
        {
            _activity = activity;
            // Set at construction so items are ordered by AS_SeqNo ascending; a step with sequence
            // 1 comes before one with 5.
            SetItemsOrder(new SortingDescription("AS_SeqNo", SortingDirection.Ascending));
        }

        public ActivityStepWithCommand GetActivityStep(int activityStepInternalId)
        {
            // Delegates to the base lookup by AS_ID value.
            return GetObjectByInternalId(activityStepInternalId);
        }

        public ActivityStepWithCommand GetActivityStepAtIndex(int index)
        {
            // Delegates to the base lookup by position.
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Hides rather than overrides the base LoadItems. The builder first adds its status
        /// filters, which need this collection's activity id, and only then does the base load run
        /// with them. Calling the base LoadItems directly with the same builder would leave the
        /// status filter out.
        /// </summary>
        public IEnumerable<int> LoadItems(ActivityStepCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.SetFilterParamters(_activity);
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Internal wrapper that lets other classes in the assembly trigger
        /// RefreshCollectionAfterSave.
        /// </summary>
        internal void RefreshCollection()
        {
            RefreshCollectionAfterSave();
        }

        /// <summary>
        /// Creates a step object for one AS_ID, handing it the same activity that the collection
        /// holds.
        /// </summary>
        protected override ActivityStepWithCommand Load(int activityStepInternalId)
        {
            return new ActivityStepWithCommand(activityStepInternalId, _activity);
        }
    }
}

using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Activities
{
    /// <summary>
    /// Steps of one step group for an activity, limited to the supported command types and sorted
    /// by AS_SeqNo.
    /// </summary>
    public class ActivityStepCollection : BusinessObjectCollection<int, ActivityStepWithCommand>
    {
        private const string OnlyActivityStepGroupDefaultCondition = @" AND
         ASG_ID = @activityStepGroupId";

        /// <summary>
        /// A step whose AS_CMD is NULL is always kept. Any command value missing from this list
        /// hides the step, so adding a command means adding it both here and to the constructor
        /// parameters.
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

        private readonly CustomerActivity _activity;

        /// <summary>
        /// The parameter names must match the @ names in the condition one for one; a mismatch
        /// leaves a placeholder unbound.
        /// </summary>
        internal ActivityStepCollection(int activityStepGroupInternalId, CustomerActivity activity) : base("AppointmentStep.AS_ID"
                                                                                                         , "AppointmentStep"
                                                                                                         , OnlyActivityStepGroupDefaultCondition + OnlySupportedActivityStepTypesCondition
                                                                                                         , new DbIntParameter("activityStepGroupId", activityStepGroupInternalId)
                                                                                                         , new DbIntParameter("cmdCreateNewOrder", (int)CommandCodelistItem.CreateNewOrder)
                                                                                                         , new DbIntParameter("cmdTradeAssetAudit", (int)CommandCodelistItem.TradeAssetAudit)
                                                                                                         , new DbIntParameter("cmdTradeAssetList", (int)CommandCodelistItem.TradeAssetsList)
                                                                                                         , new DbIntParameter("cmdCreateNewCompensation", (int)CommandCodelistItem.CreateNewCompensation)
                                                                                                         , new DbIntParameter("cmdCustomersList", (int)CommandCodelistItem.CustomersList)
                                                                                                         , new DbIntParameter("cmdProductList", (int)CommandCodelistItem.ProductsList)
                                                                                                         , new DbIntParameter("cmdNoticeList", (int)CommandCodelistItem.NoticesList)
                                                                                                         , new DbIntParameter("cmdOrdersList", (int)CommandCodelistItem.OrdersList)
                                                                                                         , new DbIntParameter("cmdFormsList", (int)CommandCodelistItem.FormsList)
                                                                                                         , new DbIntParameter("cmdCompensationsList", (int)CommandCodelistItem.CompensationsList)
                                                                                                         , new DbIntParameter("cmdActivityList", (int)CommandCodelistItem.ActivityList)
                                                                                                         , new DbIntParameter("cmdExpensesList", (int)CommandCodelistItem.ExpensesList)
                                                                                                         , new DbIntParameter("cmdMonitoringsList", (int)CommandCodelistItem.MonitoringsList)
                                                                                                         , new DbIntParameter("cmdReceivablesList", (int)CommandCodelistItem.ReceivablesList)
                                                                                                         , new DbIntParameter("cmdTasksList", (int)CommandCodelistItem.TasksList)
                                                                                                         , new DbIntParameter("cmdActivityFinish", (int)CommandCodelistItem.ActivityFinish)
                                                                                                         , new DbIntParameter("cmdContactPersonList", (int)CommandCodelistItem.ContactPersonsList)
                                                                                                         , new DbIntParameter("cmdObjectivesList", (int)CommandCodelistItem.ObjectivesList)
                                                                                                         , new DbIntParameter("cmdActivityNotes", (int)CommandCodelistItem.ActivityNotes)
                                                                                                         , new DbIntParameter("cmdCampaignList", (int)CommandCodelistItem.CampaignList)
                                                                                                         , new DbIntParameter("cmdPlanogramList", (int)CommandCodelistItem.PlanogramList)
                                                                                                         , new DbIntParameter("cmdSalesFolderList", (int)CommandCodelistItem.SalesFolderList)
                                                                                                         , new DbIntParameter("cmdActivityHistoryList", (int)CommandCodelistItem.ActivityHistory)
                                                                                                         , new DbIntParameter("cmdCustomerGenInfo", (int)CommandCodelistItem.CustomersDetail)
                                                                                                         , new DbIntParameter("cmdLocationList", (int)CommandCodelistItem.LocationsList)
                                                                                                         , new DbIntParameter("cmdTakeAuditPhotos", (int)CommandCodelistItem.AuditStatement)
                                                                                                         , new DbIntParameter("cmdSalesTargetsList", (int)CommandCodelistItem.SalesTargetsList)
                                                                                                         , new DbIntParameter("cmdBookingSheetsList", (int)CommandCodelistItem.StockOrdersList)
                                                                                                         , new DbIntParameter("cmdChecklistItem", (int)CommandCodelistItem.Checklist)
                                                                                                         , new DbIntParameter("cmdOutgoingPaymentsList", (int)CommandCodelistItem.OutgoingPaymentsList)
                                                                                                         , new DbIntParameter("externalLink", (int)CommandCodelistItem.ExternalLink)
                                                                                                         , new DbIntParameter("nothingToDo", (int)CommandCodelistItem.NothingToDo)
                                                                                                         , new DbIntParameter("externalApplication", (int)CommandCodelistItem.ExternalApplication))
        {
            _activity = activity;
            // Items come out by sequence number, so index-based access follows the plan order.
            SetItemsOrder(new SortingDescription("AS_SeqNo", SortingDirection.Ascending));
        }

        public ActivityStepWithCommand GetActivityStep(int activityStepInternalId)
        {
            return GetObjectByInternalId(activityStepInternalId);
        }

        public ActivityStepWithCommand GetActivityStepAtIndex(int index)
        {
            // The index refers to the loaded, sorted items and not to the step id.
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// The filter's parameters need the activity, so they are set here before the base load
        /// runs.
        /// </summary>
        public IEnumerable<int> LoadItems(ActivityStepCollectionFilterBuilder filterBuilder)
        {
            // Every call adds filters to the builder again, so reusing one builder across loads
            // can stack duplicate conditions.
            filterBuilder.SetFilterParamters(_activity);
            return base.LoadItems(filterBuilder);
        }

        internal void RefreshCollection()
        {
            RefreshCollectionAfterSave();
        }

        /// <summary>
        /// Each step is built for this collection's activity.
        /// </summary>
        protected override ActivityStepWithCommand Load(int activityStepInternalId)
        {
            return new ActivityStepWithCommand(activityStepInternalId, _activity);
        }
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivityStepWithCommand : ActivityStepWithChildren
    {
        /// <summary>
        /// Holds the same business object that the base class keeps privately, so this class and
        /// its subclasses can reach its Type, Id and Description.
        /// </summary>
        protected readonly BusinessLayer.Activities.ActivityStepWithCommand _activityStepWithCommand;
        /// <summary>
        /// Caches the mapped command type and stays null until ActivityStepWithCommandType is first
        /// read.
        /// </summary>
        private ActivityStepWithCommandType? _type;

        internal ActivityStepWithCommand(BusinessLayer.Activities.ActivityStepWithCommand activityStepWithCommand, CustomerActivity customerActivity) : base(activityStepWithCommand, customerActivity)
        {
            _activityStepWithCommand = activityStepWithCommand;
        }

        public ActivityStepWithCommandType ActivityStepWithCommandType
        {
            get
            {
                // On the first read the business type is mapped and stored, and later reads return
                // the stored value even if the business type changes afterwards; if the mapping
                // throws, _type stays null and the next read tries again.
                if (_type == null)
                {
                    _type = GetActivityStepWithCommandType(_activityStepWithCommand.Type);
                }

                return _type.Value;
            }
        }

        public string Id => _activityStepWithCommand.Id;

        public override ActivityStepType Type => ActivityStepType.WithCommand;

        /// <summary>
        /// The description is read inside the work passed to CustomTaskScheduler.Schedule, and the
        /// local is returned only after that awaited work has finished; it starts as null, so null
        /// comes back if nothing is assigned.
        /// </summary>
        public override async Task<string> GetDescriptionAsync()
        {
            string description = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                description = _activityStepWithCommand.Description;
            });

            return description;
        }

        /// <summary>
        /// Completes the step on the business layer and reports true whenever that call finishes
        /// without throwing, so failures show up as exceptions rather than as false.
        /// </summary>
        public override async Task<bool> MarkAsCompletedAsync()
        {
            await MarkAsCompletedOnBlAsync();
            return true;
        }

        /// <summary>
        /// Maps each business step type to the application value of the same name, testing one case
        /// after another; for example, the business TasksList yields
        /// ActivityStepWithCommandType.TasksList. A new business value needs its own branch here,
        /// or it falls through to the exception.
        /// </summary>
        private ActivityStepWithCommandType GetActivityStepWithCommandType(BusinessLayer.Activities.ActivityStepType type)
        {
            if (type == BusinessLayer.Activities.ActivityStepType.ActivitiesList)
            {
                return ActivityStepWithCommandType.ActivitiesList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ActivityFinish)
            {
                return ActivityStepWithCommandType.ActivityFinish;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ActivityNotes)
            {
                return ActivityStepWithCommandType.ActivityNotes;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.CampaignsList)
            {
                return ActivityStepWithCommandType.CampaignsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ContactsList)
            {
                return ActivityStepWithCommandType.ContactsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.CreateNewOrder)
            {
                return ActivityStepWithCommandType.CreateNewOrder;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.TradeAssetAudit)
            {
                return ActivityStepWithCommandType.TradeAssetAudit;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.TradeAssetList)
            {
                return ActivityStepWithCommandType.TradeAssetList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.CustomerDetails)
            {
                return ActivityStepWithCommandType.CustomerDetails;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ExpensesList)
            {
                return ActivityStepWithCommandType.ExpensesList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.FormsList)
            {
                return ActivityStepWithCommandType.FormsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.MonitoringsList)
            {
                return ActivityStepWithCommandType.MonitoringsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.NotDefined)
            {
                return ActivityStepWithCommandType.NotDefined;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.NoticesList)
            {
                return ActivityStepWithCommandType.NoticesList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ObjectivesList)
            {
                return ActivityStepWithCommandType.ObjectivesList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.OrdersList)
            {
                return ActivityStepWithCommandType.OrdersList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.PlanogramsList)
            {
                return ActivityStepWithCommandType.PlanogramsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ProductsList)
            {
                return ActivityStepWithCommandType.ProductsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ReceivablesList)
            {
                return ActivityStepWithCommandType.ReceivablesList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.SalesFolderDocumentsList)
            {
                return ActivityStepWithCommandType.SalesFolderDocumentsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.TargetsList)
            {
                return ActivityStepWithCommandType.TargetsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.TasksList)
            {
                return ActivityStepWithCommandType.TasksList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.CustomerGenInfo)
            {
                return ActivityStepWithCommandType.CustomerGenInfo;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.HistoricalActivitiesList)
            {
                return ActivityStepWithCommandType.HistoricalActivitiesList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.LocationList)
            {
                return ActivityStepWithCommandType.LocationList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.CompensationsList)
            {
                return ActivityStepWithCommandType.CompensationsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.CreateNewCompensation)
            {
                return ActivityStepWithCommandType.CreateNewCompensation;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.TakeAuditPhotos)
            {
                return ActivityStepWithCommandType.TakeAuditPhotos;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.BookingSheetsList)
            {
                return ActivityStepWithCommandType.BookingSheetsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.OutgoingPaymentsList)
            {
                return ActivityStepWithCommandType.OutgoingPaymentsList;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ChecklistItem)
            {
                return ActivityStepWithCommandType.ChecklistItem;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ExternalLink)
            {
                return ActivityStepWithCommandType.ExternalLink;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.NothingToDo)
            {
                return ActivityStepWithCommandType.NothingToDo;
            }
            if (type == BusinessLayer.Activities.ActivityStepType.ExternalApplication)
            {
                return ActivityStepWithCommandType.ExternalApplication;
            }

            // Any business type with no branch above ends here, including a value outside the
            // defined enum. Because the caller caches only after a successful return, every read
            // of ActivityStepWithCommandType for such a step throws.
            throw new NotSupportedException($"Not supported activity step type: {type}");
        }

        /// <summary>
        /// Passes a lock status change on to the first child in each child list, and for a step
        /// with no children of kind NothingToDo raises this step's own status change.
        /// </summary>
        protected override void ExecuteAfterLockStatusChanged()
        {
            RaiseLockStatusChangedOnFirstItem(ChildrenActivitySteps);
            RaiseLockStatusChangedOnFirstItem(DeployedChildrenActivitySteps);

            // Both lists must be empty before the type is read, so the possibly throwing type
            // mapping runs only for childless steps. For example, a NothingToDo step with one
            // deployed child notifies that child above and skips this event.
            if (!ChildrenActivitySteps.Any() && !DeployedChildrenActivitySteps.Any() && ActivityStepWithCommandType == ActivityStepWithCommandType.NothingToDo)
            {
                RaiseStatusChangedEvent();
            }
        }

        /// <summary>
        /// Notifies only the first step of the sequence; an empty sequence notifies none.
        /// </summary>
        private void RaiseLockStatusChangedOnFirstItem(System.Collections.Generic.IEnumerable<ActivityStepRelatedToObject> activitySteps)
        {
            var firstItem = activitySteps.FirstOrDefault();

            firstItem?.RaiseLockingStepStatusChanged();
        }
    }
}

/*
 * Wraps a business-layer task whose completion means filling in or viewing a booking sheet order
 * for a customer. Completing it reads the order from the task log. Depending on whether that order
 * is already saved, whether ordering is blocked and whether the sheet is official or suggested, it
 * then raises either a preview event or a fill event on the UI context, and the fill event carries
 * a save callback. Business-layer reads run inside CustomTaskScheduler.Schedule actions, while the
 * awaits on other async calls happen outside them. Task log property changes are relayed as
 * status-change events followed by the save function, until InternalDispose unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.BookingSheets;
using Ixritec.ApplicationLayer.BookingSheets.Data;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class TaskLinkedToBookingSheet : ExecutionTask
    {
        /// <summary>
        /// Business-layer task that supplies the booking sheet definition, scoped to the activity
        /// when one is given.
        /// </summary>
        private readonly BusinessLayer.Tasks.Task _task;
        /// <summary>
        /// Source of the status and of the stored booking sheet order; its PropertyChanged drives
        /// status events and saves.
        /// </summary>
        private readonly EditableTaskLog _editableTaskLog;
        /// <summary>
        /// Optional; when present every definition and order lookup uses its business-layer
        /// activity, otherwise the unscoped overloads are called.
        /// </summary>
        private readonly CustomerActivity _activity;
        /// <summary>
        /// Invoked with this task and false after each task log property change; when null nothing
        /// is saved.
        /// </summary>
        private readonly Func<ApplicationLayer.Tasks.Task, bool, System.Threading.Tasks.Task> _saveFunc;
        /// <summary>
        /// Its business-layer customer is passed to every order and definition wrapper created
        /// here.
        /// </summary>
        private readonly Customer _customer;

        /// <summary>
        /// Raised on the UI context for an unsaved order, or with a null order and no save callback
        /// when ordering is blocked.
        /// </summary>
        public event EventHandler<FillBookingSheetOrderNeededEventArgs> FillBookingSheetOrderNeeded;

        /// <summary>
        /// Raised on the UI context when the stored order already has an internal id.
        /// </summary>
        public event EventHandler<PreviewBookingSheetOrderNeededEventArgs> PreviewBookingSheetOrderNeeded;

        public override TaskIntType IntType
        {
            get
            {
                return TaskIntType.LinkedToBookingSheet;
            }
        }

        /// <summary>
        /// Passes null to the base for the argument that the form-linked task uses as its remove
        /// action.
        /// </summary>
        internal TaskLinkedToBookingSheet(BusinessLayer.Tasks.Task task, EditableTaskLog editableTaskLog, Customer customer, CustomerActivity activity, TaskPresenter taskPresenter, Func<ApplicationLayer.Tasks.Task, bool, System.Threading.Tasks.Task> saveFunc)
          : base(task, editableTaskLog, activity, taskPresenter, null, saveFunc)
        {
            this._task = task;
            this._editableTaskLog = editableTaskLog;
            this._activity = activity;
            this._saveFunc = saveFunc;
            this._customer = customer;

            // Removing before adding keeps at most one subscription of this handler, because
            // delegates to the same method and target compare equal; removing an absent handler
            // does nothing.
            this._editableTaskLog.PropertyChanged -= new PropertyChangedEventHandler(this.HandleTaskOnPropertyChanged);
            this._editableTaskLog.PropertyChanged += new PropertyChangedEventHandler(this.HandleTaskOnPropertyChanged);
        }

        /// <summary>
        /// Throws InvalidOperationException when the definition reports Enabled false; a missing
        /// definition counts as enabled. A rejected task opens nothing.
        /// </summary>
        public override async void SetAsCompleted()
        {
            if (!await GetIsEnabledAsync())
            {
                throw new InvalidOperationException("BookingSheet is disabled");
            }

            if (GetStatus() != TaskStatus.Rejected)
            {
                // Computed before scheduling because it awaits the definition load, which the
                // synchronous scheduled action cannot do.
                bool isOrderingBlocked = await GetIsOrderingBlockedAsync();

                await CustomTaskScheduler.Schedule(new Action(() =>
                {
                    BusinessLayer.BookingSheets.Order.BookingSheetOrder bookingSheetOrder = this._activity != null ? this._editableTaskLog.GetBookingSheetOrder(this._activity.CustomerActivityBl) : this._editableTaskLog.GetBookingSheetOrder();
                    // A log without an order raises no event at all.
                    if (bookingSheetOrder == null)
                    {
                        return;
                    }

                    // An internal id marks an order that has been saved, so it is only previewed,
                    // wrapped by the factory with the customer.
                    if (bookingSheetOrder.BookingSheetOrderInternalId.HasValue)
                    {
                        BookingSheetOrderFactory factory = new BookingSheetOrderFactory();
                        var aLBookingSheetOrder = factory.CreateBookingSheetOrder(bookingSheetOrder, this._customer.BlCustomer);

                        this.RaisePreviewBookingSheetOrderNeeded(aLBookingSheetOrder);
                    }
                    else
                    {
                        // Blocked ordering still raises the fill event, but the handler gets only
                        // the blocked flag, with no order and no save callback.
                        if (isOrderingBlocked)
                        {
                            this.RaiseFillBookingSheetOrdergNeeded(null, isOrderingBlocked, null);
                        }
                        else
                        {
                            // Every type other than Official takes the suggested branch and is
                            // cast to the suggested business type.
                            if (bookingSheetOrder.Type == Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetType.Official)
                            {
                                var offcialBookingSheetOrder = global::Ixritec.ApplicationLayer.BookingSheets.Order.OfficialBookingSheetOrder.Create((Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder)bookingSheetOrder, this._customer.BlCustomer);

                                // The save is deferred: it runs only when the handler invokes the
                                // callback, saving this wrapped official order.
                                this.RaiseFillBookingSheetOrdergNeeded(offcialBookingSheetOrder, isOrderingBlocked, () =>
                                {
                                    return this.SaveFilledBookingSheetOrderAsync(offcialBookingSheetOrder);
                                });
                            }
                            else
                            {
                                var suggestedBookingSheetOrder = global::Ixritec.ApplicationLayer.BookingSheets.Order.SuggestedBookingSheetOrder.Create((Ixritec.BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder)bookingSheetOrder, this._customer.BlCustomer);

                                // The suggested order's own SaveAsync method is handed over
                                // directly as the callback.
                                this.RaiseFillBookingSheetOrdergNeeded(suggestedBookingSheetOrder, isOrderingBlocked, suggestedBookingSheetOrder.SaveAsync);
                            }
                        }
                    }
                }));
            }
        }

        private async System.Threading.Tasks.Task<BookingSheetOrder> SaveFilledBookingSheetOrderAsync(OfficialBookingSheetOrder officialBookingSheetOrder)
        {
            return await officialBookingSheetOrder.SaveAsync();
        }

        /// <summary>
        /// Prefers the definition attached to the task. If there is none and the task is Completed,
        /// it falls back to the definition carried by a saved order (one with an internal id).
        /// Returns null when neither exists.
        /// </summary>
        public async System.Threading.Tasks.Task<BookingSheetDefinition> GetBookingSheetDefinitionAsync()
        {
            BookingSheetDefinition aLDefinition = null;

            await CustomTaskScheduler.Schedule(new Action(() =>
            {
                var bookingSheetDefinition = this._activity != null ? this._task.GetBookingSheetDefinition(this._activity.CustomerActivityBl) : this._task.GetBookingSheetDefinition();

                if (bookingSheetDefinition != null)
                {
                    aLDefinition = this.ToAlDefinition(bookingSheetDefinition);
                }
                else if (this._editableTaskLog != null)
                {
                    if (this.GetStatus().Equals(TaskStatus.Completed))
                    {
                        var bookingSheetOrder = this._activity != null ? this._editableTaskLog.GetBookingSheetOrder(this._activity.CustomerActivityBl) : this._editableTaskLog.GetBookingSheetOrder();
                        if (bookingSheetOrder != null)
                        {
                            if (bookingSheetOrder.BookingSheetOrderInternalId.HasValue && (bookingSheetOrder.BookingSheetDefinition != null))
                            {
                                aLDefinition = this.ToAlDefinition(bookingSheetOrder.BookingSheetDefinition);
                            }
                        }
                    }
                }
            }));

            return aLDefinition;
        }

        /// <summary>
        /// Returns the stored order wrapped by the factory only for a Completed task whose order
        /// has an internal id; any other status returns null without scheduling any work.
        /// </summary>
        public async System.Threading.Tasks.Task<BookingSheetOrder> GetBookingSheetOrderAsync()
        {
            BookingSheetOrder aLDefinition = null;

            if (this.GetStatus().Equals(TaskStatus.Completed))
            {
                await CustomTaskScheduler.Schedule(new Action(() =>
                {
                    var bookingSheetOrder = this._activity != null ? this._editableTaskLog.GetBookingSheetOrder(this._activity.CustomerActivityBl) : this._editableTaskLog.GetBookingSheetOrder();

                    if (bookingSheetOrder != null)
                    {
                        if (bookingSheetOrder.BookingSheetOrderInternalId.HasValue)
                        {
                            BookingSheetOrderFactory factory = new BookingSheetOrderFactory();
                            aLDefinition = factory.CreateBookingSheetOrder(bookingSheetOrder, this._customer.BlCustomer);
                        }
                    }
                }));
            }

            return aLDefinition;
        }

        /// <summary>
        /// The log's raw status is cast directly, so its values must match TaskStatus.
        /// </summary>
        public override TaskStatus GetStatus()
        {
            return (TaskStatus)this._editableTaskLog.Status;
        }

        public override async System.Threading.Tasks.Task<bool> GetIsEnabledAsync()
        {
            // No definition yields true, so a task without a booking sheet is never reported as
            // disabled.
            return (await GetBookingSheetDefinitionAsync())?.Enabled ?? true;
        }

        public override async System.Threading.Tasks.Task<string> GetDisabledMessageAsync()
        {
            // Null when there is no definition.
            return (await GetBookingSheetDefinitionAsync())?.DisabledMessage;
        }

        /// <summary>
        /// The task log holds a reference to this handler through its event, so unsubscribing stops
        /// it calling into a disposed task.
        /// </summary>
        internal override void InternalDispose()
        {
            base.InternalDispose();
            this._editableTaskLog.PropertyChanged -= new PropertyChangedEventHandler(this.HandleTaskOnPropertyChanged);
        }

        /// <summary>
        /// The handler is copied to a local first, so the posted delegate calls the subscribers
        /// present at raise time. Nothing is posted when there are none.
        /// </summary>
        private void RaiseFillBookingSheetOrdergNeeded(BookingSheetOrder bookingSheetOrderToFill, bool isOrderingBlocked, Func<Task<BookingSheetOrder>> saveFilledBookingSheetOrderAsync)
        {
            EventHandler<FillBookingSheetOrderNeededEventArgs> handler = this.FillBookingSheetOrderNeeded;
            if (handler != null)
                ApplicationSessionContext.Instance.PostInUiContext((Action)(() => handler(this, new FillBookingSheetOrderNeededEventArgs(bookingSheetOrderToFill, isOrderingBlocked, saveFilledBookingSheetOrderAsync))));
        }

        /// <summary>
        /// Same snapshot-and-post pattern as the fill event, carrying only the saved order.
        /// </summary>
        private void RaisePreviewBookingSheetOrderNeeded(BookingSheetOrder bookingSheetOrder)
        {
            EventHandler<PreviewBookingSheetOrderNeededEventArgs> handler = this.PreviewBookingSheetOrderNeeded;
            if (handler != null)
                ApplicationSessionContext.Instance.PostInUiContext((Action)(() => handler(this, new PreviewBookingSheetOrderNeededEventArgs(bookingSheetOrder))));
        }

        private void RaiseStatusChangedEvent(TaskStatusChangetEventArgs taskStatusChangeEventArgs)
        {
            this.OnStatusChanged(taskStatusChangeEventArgs);
        }

        /// <summary>
        /// Any property change, not only Status, raises a status event with the log's current
        /// status and then awaits the save function.
        /// </summary>
        private async void HandleTaskOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var taskLog = (EditableTaskLog)sender;
            this.RaiseStatusChangedEvent(new TaskStatusChangetEventArgs((TaskStatus)taskLog.Status));
            if (this._saveFunc != null)
            {
                await this._saveFunc.Invoke(this, false);
            }
        }

        /// <summary>
        /// Picks the application-layer wrapper by the Type tag and casts to the matching business
        /// subclass; any other tag throws ArgumentException naming the runtime class.
        /// </summary>
        private ApplicationLayer.BookingSheets.Definition.BookingSheetDefinition ToAlDefinition
            (Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinition)
        {
            BookingSheetDefinition aLDefinition;
            switch (bookingSheetDefinition.Type)
            {
                case Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetType.Official:
                    aLDefinition = global::Ixritec.ApplicationLayer.BookingSheets.Definition.OfficialBookingSheetDefinition.Create((Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition)bookingSheetDefinition, this._customer.BlCustomer);
                    break;
                case Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested:
                    aLDefinition = global::Ixritec.ApplicationLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition.Create((Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition)bookingSheetDefinition, this._customer.BlCustomer);
                    break;
                default:
                    throw new ArgumentException($"Unknown type ({bookingSheetDefinition.GetType()}) of booking sheet");
            }

            return aLDefinition;
        }

        /// <summary>
        /// False unless a definition exists and its Official or Suggested subtype reports ordering
        /// as blocked; other types stay false.
        /// </summary>
        private async System.Threading.Tasks.Task<Boolean> GetIsOrderingBlockedAsync()
        {
            bool isOrderingBlocked = false;

            BookingSheetDefinition bookingSheetDefinition = await this.GetBookingSheetDefinitionAsync();
            if (bookingSheetDefinition != null)
            {
                if (bookingSheetDefinition.Type == BookingSheetType.Official)
                {
                    isOrderingBlocked = await ((OfficialBookingSheetDefinition)bookingSheetDefinition).GetIsOrderingBlockedAsync();
                }
                else if (bookingSheetDefinition.Type == BookingSheetType.Suggested)
                {
                    isOrderingBlocked = await ((SuggestedBookingSheetDefinition)bookingSheetDefinition).GetIsOrderingBlockedAsync();
                }
            }

            return isOrderingBlocked;
        }
    }
}

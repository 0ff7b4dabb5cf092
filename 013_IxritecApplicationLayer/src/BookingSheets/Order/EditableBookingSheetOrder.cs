/*
 * Adds editing support to an application-layer booking sheet order. PrepareForEditAsync needs a
 * running customer activity and does its work once per instance: on the custom scheduler it
 * validates the business order's configuration, falls back to the default configuration for
 * missing references, and puts the order into edit mode; it then may prefill confirmed quantities
 * through the subclass and marks the sheet definition as not new. The six codelist getters read
 * static business-layer codelists on the scheduler, and the protected helpers let subclasses
 * notify the presenter after a save or cancel.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    using System;
    using System.IO;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Activities;
    using Ixritec.ApplicationLayer.Codelists;
    using Ixritec.ApplicationLayer.Core;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Presenters;
    using Ixritec.BusinessLayer.BookingSheets.Order;
    using Ixritec.BusinessLayer.Customers;

    public abstract class EditableBookingSheetOrder :
        Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetOrder
    {
        /// <summary>
        /// Set only after every step of PrepareForEditAsync has succeeded, so an exception leaves
        /// it false and a later call repeats the preparation.
        /// </summary>
        protected bool _isPreparedForEdit;

        /// <summary>
        /// Kept so repeated PrepareForEditAsync calls return the first result; holds the enum's
        /// default value until a preparation has stored one.
        /// </summary>
        private
            BookingSheetConfigurationAndCustomizationError _bookingSheetConfigurationAndCustomizationError;

        protected
            EditableBookingSheetOrder(
            Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder bookingSheetOrder,
            Ixritec.BusinessLayer.Customers.Customer customer)
            : base(bookingSheetOrder, customer)
        {
            _bookingSheetOrder = bookingSheetOrder;
        }

        public event EventHandler ConfirmedValueChanged;

        public abstract override BookingSheetOrderType Type { get; }

        public abstract override DateTime? CreationDate { get; }

        protected abstract override
            Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderRecipientCollection
            BookingSheetOrderRecipientCollection { get; }
        
        /// <summary>
        /// After the first successful run, further calls skip all work and return the same stored
        /// configuration result.
        /// </summary>
        public async Task<BookingSheetConfigurationAndCustomizationError> PrepareForEditAsync()
        {
            CustomerActivity customerActivity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

            if (customerActivity == null)
            {
                throw new InvalidOperationException("Activity is not currently running");
            }

            if (!this._isPreparedForEdit)
            {
                await CustomTaskScheduler.Schedule(
                    () =>
                    {
                        // Only orders whose IsEdit is true are cast to the business editable type;
                        // any other order makes the scheduled work throw InvalidDataException.
                        if (_bookingSheetOrder.IsEdit)
                        {
                            var bookingSheetOrderEditable =
                                (BusinessLayer.BookingSheets.Order.EditableBookingSheetOrder)
                                this._bookingSheetOrder;

                            BookingSheetConfigurationError bookingSheetConfigurationError =
                                bookingSheetOrderEditable.ValidateConfigurationAndCustomization();

                            switch (bookingSheetConfigurationError)
                            {
                                // Both missing-reference errors switch to the default
                                // configuration; any other result leaves the configuration as it
                                // is but is still stored and returned.
                                case BookingSheetConfigurationError.MissingReferencedElementInCustomization:
                                case BookingSheetConfigurationError.MissingReferencedCustomization:
                                    bookingSheetOrderEditable.SwitchActualConfigurationToDefaultConfiguration();
                                    break;
                            }

                            // The cast keeps the numeric value of the business enum.
                            this._bookingSheetConfigurationAndCustomizationError =
                                (BookingSheetConfigurationAndCustomizationError)bookingSheetConfigurationError;

                            // Edit runs after any configuration switch, so editing starts from the
                            // configuration chosen above.
                            bookingSheetOrderEditable.Edit(customerActivity.CustomerActivityBl);
                        }
                        else
                        {
                            throw new InvalidDataException(
                                "Invalid BookingSheetOrder Type: " + this._bookingSheetOrder.Type);
                        }
                    });

                // Confirmed quantities are prefilled only when the user setting is on and the
                // order is a final suggested one, the only kind with both quantities.
                if (await ApplicationSessionContext.Instance.CurrentUser.Configuration
                    .GetIsPrefillBookingSheetsConfirmedQtyEnabledAsync())
                {
                    if (_bookingSheetOrder.Type == BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalSuggested
                        || _bookingSheetOrder.Type == BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalSuggested)
                    {
                        await this.PrefillBookingSheetsConfirmedQtyAsync();
                    }
                }

                // Runs before the flag is set, so a failure here also leaves the order to be
                // prepared again.
                await BookingSheetsPresenter.SetAsNotNewAsync(this._bookingSheetOrder.BookingSheetDefinition);
                this._isPreparedForEdit = true;
            }

            return this._bookingSheetConfigurationAndCustomizationError;
        }

        /// <summary>
        /// The static codelist is read on the scheduler, and the conversion to presenter items then
        /// runs through GetCodelistValuesAsync outside it; getters 2 to 6 follow the same steps
        /// with their own codelist.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(
                () =>
                { codelistItemCollection = BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist1PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(
                () =>
                { codelistItemCollection = BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist2PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(
                () =>
                { codelistItemCollection = BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist3PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(
                () =>
                { codelistItemCollection = BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist4PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(
                () =>
                { codelistItemCollection = BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist5PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;

            await CustomTaskScheduler.Schedule(
                () =>
                { codelistItemCollection = BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist6PossibleValues; });

            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Called only from PrepareForEditAsync, after edit mode is entered and only when the
        /// prefill setting is on and the type check passes.
        /// </summary>
        protected abstract Task PrefillBookingSheetsConfirmedQtyAsync();

        protected virtual void OnConfirmedValueChanged()
        {
            if (this.ConfirmedValueChanged != null)
            {
                this.ConfirmedValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// For subclasses to call after a save; asks the presenter to remove the last booking sheet
        /// log for this order on the current activity.
        /// </summary>
        protected async Task ExecuteAfterSaveAsync()
        {
            await BookingSheetsPresenter.RemoveLastBookingSheetLogOnCurrentActivityAsync(this);
        }

        /// <summary>
        /// For subclasses to call after a cancel; asks the presenter to update the definition
        /// status for this order.
        /// </summary>
        protected void ExecuteAfterCancel()
        {
            BookingSheetsPresenter.UpdateBookingSheetDefinitionStatus(this);
        }
    }
}

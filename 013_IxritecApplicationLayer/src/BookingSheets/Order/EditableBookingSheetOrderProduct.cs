/*
 * Adds codelist lookups and a confirmed-value change event to application-layer booking sheet
 * order products. Each of the six getters passes a selector for a static business-layer codelist
 * to GetCodelistPossibleValuesCollection, which on the custom scheduler loads that collection,
 * wraps every item in a CodelistItem and returns the list in a presenter.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.BookingSheets.Definition;
    using Ixritec.ApplicationLayer.Codelists;
    using Ixritec.ApplicationLayer.Core;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Presenters;
    using Ixritec.BusinessLayer.BookingSheets.Order;

    public abstract class EditableBookingSheetOrderProduct :
        Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetOrderProduct
    {
        protected
            EditableBookingSheetOrderProduct(
            Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct bookingSheetOrderProduct,
            Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinition, 
            string groupUnit)
            : base(bookingSheetOrderProduct, bookingSheetDefinition, groupUnit)
        {
        }

        public event EventHandler ConfirmedValueChanged;

        public abstract override
            Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetType BookingSheetType { get; }

        /// <summary>
        /// Subclasses supply the business product they wrap.
        /// </summary>
        internal abstract override
            Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct BlBookingSheetOrderProduct { get; }

        /// <summary>
        /// The selector is invoked later inside the scheduled action, not when this method is
        /// called; getters 2 to 6 differ only in the codelist they select.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            return await GetCodelistPossibleValuesCollection(
                       () => BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist1PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            return await GetCodelistPossibleValuesCollection(
                       () => BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist2PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            return await GetCodelistPossibleValuesCollection(
                       () => BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist3PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            return await GetCodelistPossibleValuesCollection(
                       () => BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist4PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            return await GetCodelistPossibleValuesCollection(
                       () => BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist5PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            return await GetCodelistPossibleValuesCollection(
                       () => BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist6PossibleValues);
        }
        
        protected virtual void OnConfirmedValueChanged()
        {
            if (this.ConfirmedValueChanged != null)
            {
                this.ConfirmedValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Unlike the order's codelist getters, this loads the collection and converts its items
        /// itself instead of calling GetCodelistValuesAsync; the list is filled inside the
        /// scheduled action and read after the await.
        /// </summary>
        private async Task<CollectionPresenter<CodelistItem>> GetCodelistPossibleValuesCollection(
            Func<BusinessLayer.Codelists.CodelistItemCollection> getCodelistItemCollectionFunc)
        {
            List<CodelistItem> codelistItems = null;

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BusinessLayer.Codelists.CodelistItemCollection collection = getCodelistItemCollectionFunc.Invoke();
                    // LoadItems runs on every call, before the items are read and converted.
                    collection.LoadItems();
                    codelistItems = collection.Select(x => new CodelistItem(x)).ToList();
                });

            return new CollectionPresenter<CodelistItem>(codelistItems);
        }
    }
}

/*
 * Official booking sheet product that adds delivery date definitions and budget data to the base
 * product. Both are read from the business-layer product inside the custom scheduler. Delivery
 * dates are rebuilt on each call, while budget data is cached once found. Instances come only from
 * Create, which runs InitBaseProperties so the base wrappers are set before use.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition

{
    public class OfficialBookingSheetProduct : BookingSheetProduct
    {
        private readonly BusinessLayer.BookingSheets.Definition.OfficialBookingSheetProduct _officialBookingSheetProduct;
        /// <summary>
        /// Cached by GetBudgetDataAsync; it stays null while the business-layer product has no
        /// budget data.
        /// </summary>
        private BudgetData _budgetData;

        private OfficialBookingSheetProduct(BusinessLayer.BookingSheets.Definition.OfficialBookingSheetProduct officialBookingSheetProduct, BookingSheetDefinition bookingSheetDefinition)
            : base(officialBookingSheetProduct, bookingSheetDefinition)
        {
            _officialBookingSheetProduct = officialBookingSheetProduct;
        }

        public async Task<CollectionPresenter<BookingSheetDeliveryDateDefinition>> GetDeliveryDateDefinitionsAsync()
        {
            var bookingSheetDeliveryDateDefinitions = new List<BookingSheetDeliveryDateDefinition>();
            // Loads the delivery dates before enumerating and wraps each one; an empty collection
            // gives an empty presenter.
            await CustomTaskScheduler.Schedule(() =>
            {
                BookingSheetDeliveryDateDefinitionCollection deliveryDates = _officialBookingSheetProduct.DeliveryDates;
                deliveryDates.LoadItems();
                foreach (BusinessLayer.BookingSheets.Definition.BookingSheetDeliveryDateDefinition bookingSheetDeliveryDateDefinition in deliveryDates)
                {
                    bookingSheetDeliveryDateDefinitions.Add(new BookingSheetDeliveryDateDefinition(bookingSheetDeliveryDateDefinition));
                }
            });

            return new CollectionPresenter<BookingSheetDeliveryDateDefinition>(bookingSheetDeliveryDateDefinitions);
        }

        public async Task<BudgetData> GetBudgetDataAsync()
        {
            // Only a non-null result is cached, so a product without budget data schedules the
            // lookup again on every call and returns null each time.
            if (_budgetData == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (_officialBookingSheetProduct.BudgetData != null)
                    {
                        _budgetData = BudgetData.Create(_officialBookingSheetProduct.BudgetData);
                    }
                });
            }

            return _budgetData;
        }

        /// <summary>
        /// The constructor is private, so this is the way to obtain an instance. InitBaseProperties
        /// must follow construction, or Product and the codelist values stay null.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static OfficialBookingSheetProduct Create(BusinessLayer.BookingSheets.Definition.OfficialBookingSheetProduct officialBookingSheetProduct, BookingSheetDefinition bookingSheetDefinition)
        {
            var result = new OfficialBookingSheetProduct(officialBookingSheetProduct, bookingSheetDefinition);
            result.InitBaseProperties();

            return result;
        }
    }
}

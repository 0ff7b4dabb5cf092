/*
 * Wraps one business-layer booking sheet line of a historical payment for the application layer.
 * Create builds the booking sheet definition first, then picks the order product and order
 * wrappers from the order's booking sheet type, and finally copies the shared fields through
 * InitBaseProperties. Value is read straight from the business-layer item, and the budget is
 * loaded on demand through the custom task scheduler.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Customers;
using BookingSheetType = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetType;
using BlFinalOfficialBookingSheetOrderProduct = Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct;
using BlFinalConfirmedSuggestedBookingSheetOrderProduct = Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrderProduct;

namespace Ixritec.ApplicationLayer.Payments
{
    /// <summary>
    /// Set only through Create, because the constructor is private and leaves the product, the
    /// order and the base properties unset.
    /// </summary>
    public class HistoricalPaymentBookingSheetItem : HistoricalPaymentItem
    {
        private readonly BusinessLayer.Payments.HistoricalPaymentBookingSheetItem _historicalPaymentBookingSheetItem;
        /// <summary>
        /// Filled by Create in the branch that matches the order type and not changed afterwards.
        /// </summary>
        private BookingSheetOrderProduct _bookingSheetOrderProduct;
        private BookingSheetOrder _bookingSheetOrder;

        private HistoricalPaymentBookingSheetItem(
            BusinessLayer.Payments.HistoricalPaymentBookingSheetItem historicalPaymentBookingSheetItem) : base(
            historicalPaymentBookingSheetItem)
        {
            _historicalPaymentBookingSheetItem = historicalPaymentBookingSheetItem;
        }

        public BookingSheetOrderProduct BookingSheetOrderProduct => _bookingSheetOrderProduct;

        public BookingSheetOrder BookingSheetOrder => _bookingSheetOrder;

        public override PaymentItemType Type => PaymentItemType.BookingSheet;

        public override decimal Value => _historicalPaymentBookingSheetItem.Value;

        /// <summary>
        /// Runs the business-layer budget read inside CustomTaskScheduler.Schedule and returns the
        /// wrapped budget once that work has finished, or null when the item has no budget.
        /// </summary>
        public async Task<Budget> GetBudgetAsync()
        {
            Budget result = null;

            // The lambda writes into the captured result variable, which is only read after the
            // await has completed.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalPaymentBookingSheetItem.Budget != null)
                {
                    result = Budget.Create(_historicalPaymentBookingSheetItem.Budget);
                }
            });

            return result;
        }

        /// <summary>
        /// Marked as needing the scheduler, so it is meant to be called from work already running
        /// under CustomTaskScheduler, as the group builders do.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static HistoricalPaymentBookingSheetItem Create(
            BusinessLayer.Payments.HistoricalPaymentBookingSheetItem historicalPaymentBookingSheetItem, Customer customer)
        {
            var historicalPaymentBookingSheetItemObject =
                new HistoricalPaymentBookingSheetItem(historicalPaymentBookingSheetItem);

            // Built before the order-type switch, so an item whose definition type is neither
            // Official nor Suggested throws NotSupportedException before its order type is ever
            // checked.
            var bookingSheetDefinition = CreateBookingSheetDefinition(customer, historicalPaymentBookingSheetItem);
            // Only the two final order types are handled. Each branch casts the business-layer
            // product and order to the matching concrete type, so the runtime objects must agree
            // with the Type value or the cast throws.
            switch (historicalPaymentBookingSheetItem.BookingSheetOrder.Type)
            {
                case BookingSheetType.FinalOfficial:
                    // The unit name is taken from DefaultUnit when one is set; when DefaultUnit is
                    // null the product wrapper receives null as its unit name.
                    historicalPaymentBookingSheetItemObject._bookingSheetOrderProduct =
                        FinalOfficialBookingSheetOrderProduct.Create(
                            (BlFinalOfficialBookingSheetOrderProduct) historicalPaymentBookingSheetItem
                                .BookingSheetOrderProduct, bookingSheetDefinition,
                            historicalPaymentBookingSheetItem.BookingSheetOrderProduct.DefaultUnit != null
                                ? historicalPaymentBookingSheetItem.BookingSheetOrderProduct.DefaultUnit.Name
                                : null);

                    historicalPaymentBookingSheetItemObject._bookingSheetOrder =
                        FinalOfficialBookingSheetOrder.Create(
                            (BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder)
                            historicalPaymentBookingSheetItem.BookingSheetOrder, customer.BlCustomer);

                    // Called after the product and order fields are set; until this call every
                    // label, codelist value and custom field on the base class is still null.
                    historicalPaymentBookingSheetItemObject.InitBaseProperties();
                    break;
                case BookingSheetType.FinalConfirmedSuggested:
                    historicalPaymentBookingSheetItemObject._bookingSheetOrderProduct =
                        FinalConfirmedSuggestedBookingSheetOrderProduct.Create(
                            (BlFinalConfirmedSuggestedBookingSheetOrderProduct) historicalPaymentBookingSheetItem
                                .BookingSheetOrderProduct, bookingSheetDefinition,
                            historicalPaymentBookingSheetItem.BookingSheetOrderProduct.DefaultUnit != null
                                ? historicalPaymentBookingSheetItem.BookingSheetOrderProduct.DefaultUnit.Name
                                : null);

                    historicalPaymentBookingSheetItemObject._bookingSheetOrder =
                        FinalConfirmedSuggestedBookingSheetOrder.Create(
                            (BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder)
                            historicalPaymentBookingSheetItem.BookingSheetOrder, customer.BlCustomer);

                    historicalPaymentBookingSheetItemObject.InitBaseProperties();
                    break;
                // Any other order type, including Official or Suggested on their own, stops the
                // build with an exception that names the type.
                default:
                    throw new Exception("Unable to proces type '" +
                                        historicalPaymentBookingSheetItem.BookingSheetOrder.Type.ToString() + "'!");
            }

            return historicalPaymentBookingSheetItemObject;
        }

        /// <summary>
        /// Maps the business-layer definition of the item's order to its application-layer wrapper
        /// for the given customer; the result is passed to the product wrapper so the product knows
        /// which definition it belongs to.
        /// </summary>
        private static BookingSheetDefinition CreateBookingSheetDefinition(Customer customer,
            BusinessLayer.Payments.HistoricalPaymentBookingSheetItem historicalPaymentBookingSheetItem)
        {
            BookingSheetDefinition bookingSheetDefinition;
            var blDefinition = historicalPaymentBookingSheetItem.BookingSheetOrder.BookingSheetDefinition;
            // Dispatches on the definition's own type, which is separate from the order type used
            // in Create.
            switch (blDefinition.Type)
            {
                case BookingSheetType.Official:
                    bookingSheetDefinition =
                        OfficialBookingSheetDefinition.Create(
                            (BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition) blDefinition,
                            customer.BlCustomer);
                    break;
                case BookingSheetType.Suggested:
                    bookingSheetDefinition =
                        SuggestedBookingSheetDefinition.Create(
                            (BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition) blDefinition,
                            customer.BlCustomer);
                    break;
                default:
                    throw new NotSupportedException();
            }

            return bookingSheetDefinition;
        }
    }
}

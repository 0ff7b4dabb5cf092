/*
 * Presents the payments made across a whole customer, the global mode passed to the base
 * presenter. `CreatePaymentAsync` has the base presenter supply the user, adds a business payment
 * to the customer and wraps it. `GetUnpaidItemsStatusAsync` runs six counts inside the scheduler:
 * final orders, compensations and booking-sheet orders with unpaid items, each with and without a
 * document block. It then folds the two totals into one of four statuses. The counts reuse the
 * base class's generic `...WithUnpaidItems` methods with a step function that adds one.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments
{
    public class GlobalPaymentsPresenter : PaymentsPresenter
    {
        private readonly Customer _customer;

        internal GlobalPaymentsPresenter(Customer customer)
            : base(customer, PaymentMode.Global)
        {
            this._customer = customer;
        }

        public async Task<EditablePayment> CreatePaymentAsync()
        {
            // The base method passes in the user, and this factory adds the payment on the
            // business customer for that user and wraps it for the same customer.
            return await CreateEditablePaymentAsync(user =>
                     EditablePayment.Create(this._customer.BlCustomer.AddPayment(user.BlUser), this._customer)
            );
        }

        /// <summary>
        /// Maps the two totals to a status. For example, 0 and 0 give NotExist, 2 and 0 give
        /// AllWithDocumentBlock, 0 and 4 give AllWithoutDocumentBlock, and 1 and 3 give
        /// SomeWithDocumentBlock.
        /// </summary>
        public async Task<PaymentUnpaidItemsStatus> GetUnpaidItemsStatusAsync()
        {
            PaymentUnpaidItemsStatus result = PaymentUnpaidItemsStatus.NotExist;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Both totals are computed inside the scheduled action, so all six underlying
                // queries run there.
                int itemCountWithDocumentBlock = this.GetUnpaidItemWithDocumentBlockCount();
                int itemCountWithoutDocumentBlock = this.GetUnpaidItemWithoutDocumentBlockCount();

                if (itemCountWithDocumentBlock == 0 && itemCountWithoutDocumentBlock == 0)
                {
                    result = PaymentUnpaidItemsStatus.NotExist;
                }
                else if (itemCountWithDocumentBlock > 0 && itemCountWithoutDocumentBlock == 0)
                {
                    result = PaymentUnpaidItemsStatus.AllWithDocumentBlock;
                }
                else if (itemCountWithDocumentBlock == 0 && itemCountWithoutDocumentBlock > 0)
                {
                    result = PaymentUnpaidItemsStatus.AllWithoutDocumentBlock;
                }
                else
                {
                    result = PaymentUnpaidItemsStatus.SomeWithDocumentBlock;
                }
            });

            return result;
        }

        /// <summary>
        /// Sums the counts of the three document kinds, each filtered to documents created on the
        /// customer that have a document block.
        /// </summary>
        private int GetUnpaidItemWithDocumentBlockCount()
        {
            return
                this.GetOrderCountWithUnpaidItems(filter => filter.FilterFinalOrdersCreatedOnCustomerWithDocumentBlock()) +
                this.GetCompensationCountWithUnpaidItems(filter => filter.FilterCompensationsCreatedOnCustomerWithDocumentBlock()) +
                this.GetBookingSheetOrderCountWithUnpaidItems(filter => filter.FilterBookingSheetOrdersCreatedOnCustomerWithDocumentBlock());
        }

        /// <summary>
        /// Same as the blocked count, but with the filters for documents without a document block.
        /// </summary>
        private int GetUnpaidItemWithoutDocumentBlockCount()
        {
            return
                this.GetOrderCountWithUnpaidItems(filter => filter.FilterFinalOrdersCreatedOnCustomerWithoutDocumentBlock()) +
                this.GetCompensationCountWithUnpaidItems(filter => filter.FilterCompensationsCreatedOnCustomerWithoutDocumentBlock()) +
                this.GetBookingSheetOrderCountWithUnpaidItems(filter => filter.FilterBookingSheetOrdersCreatedOnCustomerWithoutDocumentBlock());
        }

        private int GetOrderCountWithUnpaidItems(Action<BusinessLayer.Documents.Orders.FinalOrderCollectionFilterBuilder> setFilterAction)
        {
            // The step function adds one to the running value it is given, so the result grows by
            // one each time the base method invokes it. The filter action chooses which orders
            // take part.
            return this.GetOrdersWithUnpaidItems<int>(setFilterAction, (result) =>
            {
                return result + 1;
            });
        }

        private int GetCompensationCountWithUnpaidItems(Action<BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder> setFilterAction)
        {
            return this.GetCompensationsWithUnpaidItems<int>(setFilterAction, (result) =>
            {
                return result + 1;
            });
        }

        private int GetBookingSheetOrderCountWithUnpaidItems(Action<BusinessLayer.BookingSheets.Order.BookingSheetOrderCollectionFilterBuilder> setFilterAction)
        {
            return this.GetBookingSheetOrdersWithUnpaidItems<int>(setFilterAction, (result) =>
            {
                return result + 1;
            });
        }
    }

}

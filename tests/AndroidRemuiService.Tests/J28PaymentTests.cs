/*
 * Tests for customer payments. Three tests seed Payment rows and their cheque, approval and item
 * rows, then read them through the customer's payments presenter. They check how payments are
 * split between history and waiting for approval, that a cheque payment lists its order groups and
 * items, and that the total adds items from two item tables. The last test works on the
 * business-layer Payment directly: it adds two order rows of a final order as payment items and
 * removes one of them twice.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Payments;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// The shared xUnit collection supplies the one ApplicationLayerFixture that these tests insert
    /// into.
    /// </summary>
    [Collection(ApplicationLayerCollection.Name)]
    public class J28PaymentTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J28PaymentTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Seeds a payment for customer and team 28000, created by user 7, numbered "P-" followed
        /// by its id. payer fills PMT_PayToCustomer and cancelled fills PMT_DateCancelled; both
        /// stay null when left out.
        /// </summary>
        private void InsertPayment(int id, int? payer = null, string cancelled = null)
        {
            _fixture.Insert("Payment", ("PMT_ID", id), ("CUS_ID", 28000), ("ST_ID", 28000), ("PMT_PayToCustomer", payer), ("PMT_Creator", 7),
                ("PMT_PaymentNumber", "P-" + id), ("PMT_DateCreated", "2026-11-10 09:00:00"), ("PMT_DateCancelled", cancelled));
        }

        [Fact]
        public async Task HistoryHoldsChequesAndSettledPaymentsWhileOthersWaitForApproval()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 28000, 28000);
            // A second customer that is set as the payer of payment 28001.
            _fixture.Insert("Customer", ("CUS_ID", 28100), ("CUS_INTTYPE", 1), ("CUS_Distrib", 0), ("CUS_Flags", 0), ("CUS_Name", "J28 payer"));
            InsertPayment(28001, 28100);
            _fixture.Insert("CheckPayment", ("PMT_ID", 28001), ("CHPMT_Number", "CH-1"), ("CHPMT_BankName", "J28 bank"));
            InsertPayment(28002);
            // An approval item still WaitingForApproval keeps payment 28002 out of the history.
            _fixture.Insert("ApprovalItem", ("PMT_ID", 28002), ("AI_ApprovalStatus", "WaitingForApproval"));
            // A cancelled payment with no cheque row, which is still expected in the history.
            InsertPayment(28003, null, "2026-11-11 09:00:00");

            // For this customer the presenter is the sales-team-dependent kind, and the only team
            // offered for a new payment is 28000.
            var presenter = Assert.IsType<SalesTeamDependentPaymentsPresenter>(await customer.GetPaymentsPresenterAsync());

            Assert.Equal(28000, Assert.Single(await presenter.GetPossibleSalesTeamsForNewPayment()).SalesTeamInternalId);
            var history = (await presenter.GetHistoricalPaymentsAsync()).ToList();
            // History holds the cheque payment and the cancelled one, sorted by number before
            // comparing.
            Assert.Equal(new[] { "P-28001", "P-28003" }, history.Select(x => x.PaymentNumber).OrderBy(x => x).ToArray());
            // The payer comes from PMT_PayToCustomer, customer 28100, and not from the payment's
            // own customer.
            Assert.Equal("J28 payer", history.Single(x => x.PaymentNumber == "P-28001").Payer.Name);
            Assert.Equal("P-28002", Assert.Single(await presenter.GetWaitingForApprovalPaymentsAsync()).PaymentNumber);
        }

        /// <summary>
        /// The payment page shows a cheque payment's order groups, then its items.
        /// </summary>
        [Fact]
        public async Task ItemsOfAChequePaymentAreListedAfterItsOrderGroups()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 28200, 28200);
            _fixture.Insert("Payment", ("PMT_ID", 28201), ("CUS_ID", 28200), ("ST_ID", 28200), ("PMT_Creator", 7),
                ("PMT_PaymentNumber", "P-28201"), ("PMT_DateCreated", "2026-11-10 09:00:00"));
            _fixture.Insert("CheckPayment", ("PMT_ID", 28201), ("CHPMT_Number", "CH-2"), ("CHPMT_BankName", "J28 bank"));
            _fixture.Insert("Order_tab", ("ORD_TID", 28201), ("CUS_ID", 28200), ("ST_ID", 28200), ("USR_ID", ApplicationLayerFixture.UserId), ("ORD_IntType", "Order"),
                ("ORD_Status", "Created"), ("ORD_OrderID", "J28-28201"), ("ORD_Flags", 0), ("ORD_Total", 12.5), ("ORD_ExternalyPriced", 0));
            // Pays 12.5 on row 1 of order 28201, which gives the payment one order-type group and
            // one item.
            _fixture.Insert("PaymentItemORD", ("PMT_ID", 28201), ("PMTI_ID", 1), ("ORD_TID", 28201), ("ORDR_ID", 1), ("PMTI_Value", 12.5));

            var presenter = await customer.GetPaymentsPresenterAsync();
            var payment = (await presenter.GetHistoricalPaymentsAsync()).Single(x => x.PaymentNumber == "P-28201");

            Assert.Single(await payment.GetHistoricalPaymentOrderTypeGroupsAsync());
            Assert.Single(await payment.GetHistoricalPaymentItemsAsync());
        }

        [Fact]
        public async Task TheTotalAddsAnOrderItemAndABookingSheetItemOfTheSameValue()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 28300, 28300);
            _fixture.Insert("Payment", ("PMT_ID", 28301), ("CUS_ID", 28300), ("ST_ID", 28300), ("PMT_Creator", 7),
                ("PMT_PaymentNumber", "P-28301"), ("PMT_DateCreated", "2026-11-10 09:00:00"));
            _fixture.Insert("CheckPayment", ("PMT_ID", 28301), ("CHPMT_Number", "CH-3"), ("CHPMT_BankName", "J28 bank"));
            // Both item rows use PMTI_ID 1 with the same value; the expected 25 = 12.5 + 12.5
            // shows that an equal id and value in the other table is not merged away.
            _fixture.Insert("PaymentItemORD", ("PMT_ID", 28301), ("PMTI_ID", 1), ("PMTI_Value", 12.5));
            _fixture.Insert("PaymentItemBSO", ("PMT_ID", 28301), ("PMTI_ID", 1), ("PMTI_Value", 12.5));

            var payment = (await (await customer.GetPaymentsPresenterAsync()).GetHistoricalPaymentsAsync()).Single(x => x.PaymentNumber == "P-28301");

            Assert.Equal(25m, await payment.GetTotalValueAsync());
        }

        /// <summary>
        /// Removing the same payment item twice takes its value off the totals only once.
        /// </summary>
        [Fact]
        public void RemovingAnOrderItemTwiceTakesItsValueOffTheTotalOnce()
        {
            _fixture.Insert("SalesTeam", ("ST_ID", 28400), ("ST_Name", "Team 28400"), ("ST_RealID", "ST28400"));
            _fixture.Insert("Customer", ("CUS_ID", 28400), ("CUS_INTTYPE", 1), ("CUS_Distrib", 0), ("CUS_Flags", 0), ("CUS_Name", "Customer 28400"));
            _fixture.Insert("CustomerST", ("CUS_ID", 28400), ("ST_ID", 28400), ("CST_FLAGS", 0));
            // ORD_MarkedForSettlement 1 marks the order for settlement; it is the only final order
            // this new payment is expected to offer, at index 0.
            _fixture.Insert("Order_tab", ("ORD_TID", 28401), ("CUS_ID", 28400), ("ST_ID", 28400), ("USR_ID", ApplicationLayerFixture.UserId), ("ORD_IntType", "Order"),
                ("ORD_Status", "Created"), ("ORD_OrderID", "J28-28401"), ("ORD_Flags", 0), ("ORD_Total", 10), ("ORD_ExternalyPriced", 0), ("ORD_MarkedForSettlement", 1));
            // Row 1: total 10 with tax 2; row 2: total 5 with tax 1.
            _fixture.Insert("OrderRow", ("ORD_TID", 28401), ("ORDR_ID", 1), ("ORDR_SeqNo", 1), ("ORDR_IntType", 1), ("ORDR_Qty", 1), ("ORDR_Total", 10), ("ORDR_TaxS", 2));
            _fixture.Insert("OrderRow", ("ORD_TID", 28401), ("ORDR_ID", 2), ("ORDR_SeqNo", 2), ("ORDR_IntType", 1), ("ORDR_Qty", 1), ("ORDR_Total", 5), ("ORDR_TaxS", 1));

            var payment = new Ixritec.BusinessLayer.Customers.Customer(28400).AddPayment(new Ixritec.BusinessLayer.Users.User(ApplicationLayerFixture.UserId));
            // Each list is loaded before it is read or added to: first the final orders, then the
            // chosen order's rows, then the payment items.
            payment.AvailableFinalOrders.LoadItems();
            var order = payment.AvailableFinalOrders.GetFinalOrderAtIndex(0);
            order.OrderItems.LoadItems();
            payment.PaymentItems.LoadItems();
            var first = payment.PaymentItems.AddOrderItem(order.OrderItems.GetOrderItemAtIndex(0));
            payment.PaymentItems.AddOrderItem(order.OrderItems.GetOrderItemAtIndex(1));

            payment.PaymentItems.RemoveItem(first);
            // The second call removes an item that is already gone.
            payment.PaymentItems.RemoveItem(first);

            // The expected values match row 2 alone: 5 from its ORDR_Total, and 6 with its
            // ORDR_TaxS of 1 added. Row 1's 10 and 2 were therefore taken off once.
            Assert.Equal(6m, payment.TotalValue);
            Assert.Equal(5m, payment.TotalValueWithoutVAT);
        }
    }
}

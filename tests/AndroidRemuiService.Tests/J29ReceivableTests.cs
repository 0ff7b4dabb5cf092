/*
 * Tests receivable payments for customer 29000. Without items the presenter reports that no
 * receivables are available. After open items and a cash register are inserted, it lists
 * receivables and credits with their sums. A payment is then built from one receivable, a cash
 * movement and a cheque movement, and saved, which requires the TABID id ranges to exist before
 * SaveAsync. The stored item sum is read back from the database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.ReceivablePayments;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J29ReceivableTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J29ReceivableTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Each item belongs to customer 29000, gets the real id "R-" plus its id, and is issued 30
        /// days before its due date.
        /// </summary>
        private void InsertOpenItem(int id, decimal sum, decimal paid, DateTime due)
        {
            _fixture.Insert("Receivables", ("RCV_ID", id), ("RCV_RealID", "R-" + id), ("RCV_CusID", 29000), ("RCV_Sum", sum), ("RCV_SumP", paid),
                ("RCV_Issued", due.AddDays(-30).ToString("yyyy-MM-dd")), ("RCV_Due", due.ToString("yyyy-MM-dd")));
        }

        [Fact]
        public async Task OpenReceivablesAndCreditsAreListedAndAReceivableIsPaidInCashAndByCheque()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 29000, 29000);
            _fixture.Insert("Config", ("CFG_Name", "ReceivablePayment"), ("CFG_Kind", "Configuration"),
                ("CFG_DATASD", "<Configuration version=\"1.2\"><GeneralSettings><AvailableReceivables><BuiltInAvailableReceivables /></AvailableReceivables></GeneralSettings></Configuration>"));
            var presenter = await customer.GetReceivableListPresenterAsync();
            // The presenter is fetched and asked before any Receivables row exists, so
            // ReceivablesNotAvailable is expected here. It must not be expected after the inserts
            // below.
            Assert.Contains(PayReceivableValidationFailure.ReceivablesNotAvailable, (await presenter.CanPayAnyReceivableAsync()).FailedValidations);

            // Item 29001: 100 with 40 paid, two days overdue.
            InsertOpenItem(29001, 100m, 40m, DateTime.Today.AddDays(-2));
            // Item 29002: 80 with nothing paid, due in ten days, so it is not overdue.
            InsertOpenItem(29002, 80m, 0m, DateTime.Today.AddDays(10));
            // Item 29003 is fully paid, 50 of 50, and is expected to be left out of the list.
            InsertOpenItem(29003, 50m, 50m, DateTime.Today.AddDays(-5));
            // Item 29004 has a negative sum, so it is expected in the credit list instead of the
            // receivable list.
            InsertOpenItem(29004, -30m, 0m, DateTime.Today);
            // CR_PAY "M" for user 7. Later in the test this register is resolved as a
            // CashDeskOfTypeCash.
            _fixture.Insert("CashRegister", ("CR_ID", 29010), ("USR_ID", 7), ("CR_Name", "J29 cash"), ("CR_PAY", "M"), ("CR_CashBal", 12.5m));

            var receivables = await presenter.GetReceivableCollectionAsync(new ReceivableFilter());
            // Only 29001 and 29002 are listed, sorted by id so the comparison does not depend on
            // the presenter's order.
            Assert.Equal(new[] { "R-29001", "R-29002" }, receivables.Select(x => x.Id).OrderBy(x => x).ToArray());
            // 100 + 80 = 180 across the two listed items, and 40 paid comes only from 29001.
            Assert.Equal(180m, receivables.SumOverall);
            Assert.Equal(40m, receivables.SumPaid);
            // Only 29001 is past due, with 100 - 40 = 60 open. Item 29002 is not due yet.
            Assert.Equal(60m, receivables.SumOverDue);
            var credits = await presenter.GetCreditCollectionAsync(new ReceivableFilter());
            Assert.Equal("R-29004", Assert.Single(credits).Id);
            var failures = (await presenter.CanPayAnyReceivableAsync()).FailedValidations;
            Assert.DoesNotContain(PayReceivableValidationFailure.ReceivablesNotAvailable, failures);
            Assert.DoesNotContain(PayReceivableValidationFailure.CashDeskMissingAndCreditNotAvailable, failures);
            // At this point only the "J29 cash" register exists, since the cheque register is
            // inserted later.
            Assert.Equal("J29 cash", Assert.Single(await new CashDesksPresenter().GetCashDesksAsync()).Name);

            // Paying the overdue receivable in cash and by cheque spreads both over it.
            _fixture.Insert("CashRegister", ("CR_ID", 29011), ("USR_ID", 7), ("CR_Name", "J29 cheques"), ("CR_PAY", "H"), ("CR_CashBal", 0m));
            // The TABID rows give device 1 id ranges 29020–29099 for RP_TID and RP_ID. The payment
            // save draws its ids from these ranges.
            _fixture.Insert("TABID", ("TB_ID", 29020), ("DEV_ID", 1), ("TB_NAME", "RP_TID"), ("TB_MINID", 29020), ("TB_ACTUALID", 29020), ("TB_MAXID", 29099));
            _fixture.Insert("TABID", ("TB_ID", 29021), ("DEV_ID", 1), ("TB_NAME", "RP_ID"), ("TB_MINID", 29020), ("TB_ACTUALID", 29020), ("TB_MAXID", 29099));
            var payment = await presenter.GetPayment();
            await payment.AddReceivableAsync(receivables.Single(x => x.Id == "R-29001"));
            var cashDesks = await payment.GetCashDeskCollectionAsync();
            // Each movement is matched to its desk by type: OfType picks the single cash desk here
            // and the single cheque desk below.
            await payment.AddCashDeskMovementAsync(new EditableReceivableCashMovementDataOfTypeCash { CashDesk = cashDesks.OfType<CashDeskOfTypeCash>().Single(), Sum = 25m });
            await payment.AddChequeDeskMovementAsync(new EditableReceivableCashMovementDataOfTypeDocument { CashDesk = cashDesks.OfType<CashDeskOfTypeCheque>().Single(), Sum = 10m, DocumentNumber = "CH-29" });
            await payment.SaveAsync();
            // 25 in cash + 10 by cheque = 35, stored as the payment item's sum for receivable
            // 29001.
            Assert.Equal("35", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "select RPI_Sum from ReceivablePaymentItem where RCV_ID = 29001"));
        }
    }
}

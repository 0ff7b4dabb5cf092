/*
 * Holds one finalized official booking sheet order as read from its header row. Related users,
 * activity, codelist values and child collections are resolved lazily on first access. The
 * constructor runs a single-row query, throws RecordNotFoundException when no header matches the
 * id, copies scalar columns into properties and wraps each id-based lookup in a Lazy, so no
 * further lookups run until a property is read. Save and Print hand the instance to repositories
 * created on first use. Print stores the order through the printing repository before asking the
 * print engine for output keyed by the order id.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class FinalOfficialBookingSheetOrder : BookingSheetOrder
    {
        /// <summary>
        /// Columns are aliased to the names FillFieldsFromDataReader reads. ConfirmedRebate is the
        /// sum of the order rows' final discount values and, by SQL sum semantics, is null when the
        /// order has no rows. The appointment is left joined, so a header without a matching
        /// appointment still returns a row, with a null ActivityId.
        /// </summary>
        private const string _bookingSheetOrderStatement = @"
         select Appointment.APP_ID as ActivityId,
                BookingSheetOrderHeader.BSOH_Status as Status,
                BookingSheetOrderHeader.BSOH_DateConfirmed as DateFinalized,
                BookingSheetOrderHeader.BSOH_ConfirmedBy as FinalizedBy,
                BookingSheetOrderHeader.BSOH_DateCancelled as DateCancelled,
                BookingSheetOrderHeader.BSOH_CancelledBy as CancelledBy,
                BookingSheetOrderHeader.BSOH_PONumber as PONumber,           
                BookingSheetOrderHeader.BSOH_CL1 as Codelist1,
                BookingSheetOrderHeader.BSOH_CL2 as Codelist2,
                BookingSheetOrderHeader.BSOH_CL3 as Codelist3,
                BookingSheetOrderHeader.BSOH_CL4 as Codelist4,
                BookingSheetOrderHeader.BSOH_CL5 as Codelist5,
                BookingSheetOrderHeader.BSOH_CL6 as Codelist6,
                BookingSheetOrderHeader.BSOH_TReserved as TextReserved,
                BookingSheetOrderHeader.BSOH_LReserved as IntegerReserved,
                BookingSheetOrderHeader.BSOH_NReserved as DecimalReserved,
                BookingSheetOrderHeader.BSOH_TReserved2 as TextReserved2,
                BookingSheetOrderHeader.BSOH_LReserved2 as IntegerReserved2,
                BookingSheetOrderHeader.BSOH_NReserved2 as DecimalReserved2,
                BookingSheetOrderHeader.BSOH_ContactName as ContactName,
                BookingSheetOrderHeader.BSOH_ContactSignature as ContactSignature,
                BookingSheetOrderHeader.BSOH_Note as Note,
                (select sum(BookingSheetOrderRow.BSOR_FinalDiscountValue)
                   from BookingSheetOrderRow
                  where BookingSheetOrderRow.BSOH_ID = BookingSheetOrderHeader.BSOH_ID) as ConfirmedRebate
         from BookingSheetOrderHeader
            left outer join Appointment
              on Appointment.APP_ID = BookingSheetOrderHeader.APP_ID
         where BookingSheetOrderHeader.BSOH_ID = @bookingSheetOrderHeader";

        /// <summary>
        /// These collections and repositories are created once, on first access, and reused for the
        /// instance's lifetime. The collections are built with this order.
        /// </summary>
        private readonly Lazy<ReadOnlyIncentiveProductCollection> _readOnlyIncentiveProducts;
        private readonly Lazy<BookingSheetOrderRecipientCollection> _bookingSheetOrderRecipientCollection;
        private readonly Lazy<FinalOfficialBookingSheetOrderProductGroupCollection> _finalBookingSheetOrderProductGroups;
        private readonly Lazy<BookingSheetOrderPrintingRepository> _bookingSheetOrderPrintingRepository;
        private readonly Lazy<BookingSheetOrderRepository> _bookingSheetOrderRepository;

        /// <summary>
        /// These fields are not readonly because FillFieldsFromDataReader assigns them outside the
        /// constructor, and the Activity setter can replace _activity.
        /// </summary>
        private Lazy<CustomerActivity> _activity;
        private Lazy<User> _finalizedBy;
        private Lazy<User> _cancelledBy;

        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;

        internal FinalOfficialBookingSheetOrder(int bookingSheetOrderInternalId, User user, bool isFromPayment)
            : base(bookingSheetOrderInternalId, user, isFromPayment)
        {
            // The header fields are filled before the lazy collections are built. Those
            // collections receive this instance, and they can only be read after the constructor
            // has finished.
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(_bookingSheetOrderStatement, true,
                new DbIntParameter("bookingSheetOrderHeader", bookingSheetOrderInternalId)))
            {
                // A missing header is reported as an exception, so a constructed instance always
                // has its header fields loaded.
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(reader);
            }

            _bookingSheetOrderRepository = new Lazy<BookingSheetOrderRepository>(() => new BookingSheetOrderRepository());
            _readOnlyIncentiveProducts = new Lazy<ReadOnlyIncentiveProductCollection>(() => new ReadOnlyIncentiveProductCollection(this));
            _bookingSheetOrderRecipientCollection = new Lazy<BookingSheetOrderRecipientCollection>(() => new BookingSheetOrderRecipientCollection(this));
            _finalBookingSheetOrderProductGroups = new Lazy<FinalOfficialBookingSheetOrderProductGroupCollection>(
                () => new FinalOfficialBookingSheetOrderProductGroupCollection(this));
            _bookingSheetOrderPrintingRepository = new Lazy<BookingSheetOrderPrintingRepository>(() => new BookingSheetOrderPrintingRepository());
        }

        public CustomerActivity Activity
        {
            get => _activity.Value;
            // Replaces the stored lazy with one that returns the given value, so the activity
            // lookup set up in FillFieldsFromDataReader is never run afterwards.
            internal set
            {
                _activity = new Lazy<CustomerActivity>(() => value);
            }
        }

        public DateTime? CancelledDate { get; private set; }

        public User CancelledBy
        {
            get => _cancelledBy.Value;
        }

        public DateTime? FinalizedDate { get; private set; }

        public User FinalizedBy
        {
            get => _finalizedBy.Value;
        }

        public CodelistItem Codelist1Value
        {
            get => _codelist1Value.Value;
        }

        public CodelistItem Codelist2Value
        {
            get => _codelist2Value.Value;
        }

        public CodelistItem Codelist3Value
        {
            get => _codelist3Value.Value;
        }

        public CodelistItem Codelist4Value
        {
            get => _codelist4Value.Value;
        }

        public CodelistItem Codelist5Value
        {
            get => _codelist5Value.Value;
        }

        public CodelistItem Codelist6Value
        {
            get => _codelist6Value.Value;
        }

        public string BookingSheetPONumber { get; private set; }

        public string TextField { get; private set; }

        public int? IntegerField { get; private set; }

        public decimal? DecimalField { get; private set; }

        public string TextField2 { get; private set; }

        public int? IntegerField2 { get; private set; }

        public decimal? DecimalField2 { get; private set; }

        public string ContactName { get; private set; }

        public byte[] ContactSignature { get; private set; }

        public string Note { get; private set; }

        public FinalOfficialBookingSheetOrderProductGroupCollection ProductGroups
        {
            get => _finalBookingSheetOrderProductGroups.Value;
        }

        public ReadOnlyIncentiveProductCollection ReadOnlyIncentiveProducts
        {
            get => _readOnlyIncentiveProducts.Value;
        }

        public BookingSheetOrderRecipientCollection BookingSheetOrderRecipients
        {
            get => _bookingSheetOrderRecipientCollection.Value;
        }

        public override BookingSheets.Definition.BookingSheetType Type
        {
            get => BookingSheets.Definition.BookingSheetType.FinalOfficial;
        }

        /// <summary>
        /// Delegates persistence to the repository, which is created on the first call and reused
        /// afterwards.
        /// </summary>
        public void Save()
        {
            _bookingSheetOrderRepository.Value.Save(this);
        }

        /// <summary>
        /// Runs OrderUnPaidProductsWithInaccessibleBudgetStatement for the order's sales team,
        /// customer and id, the given user and the current time. It returns true when the query
        /// yields any row, and the reader is disposed either way.
        /// </summary>
        public bool ContainsSomeUnPaidProductsWithNonZeroRebateAndInaccessibleBudget(User user)
        {
            using (var reader = DatabaseContext.Current.Database.ExecuteQuery(
                OrderUnPaidProductsWithInaccessibleBudgetStatement,
                false,
                new DbIntParameter("salesTeamId", BookingSheetDefinition.SalesTeam.SalesTeamInternalId),
                new DbIntParameter("userId", user.UserInternalId),
                new DbIntParameter("customerId", Customer.CustomerInternalId),
                new DbIntParameter("bookingSheetOrderId", BookingSheetOrderInternalId),
                new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get())))
            {
                return reader.Any();
            }
        }

        /// <summary>
        /// The printing repository saves this order before the engine runs, and the engine receives
        /// only the order id, as BookingSheetOrderID. Value throws InvalidOperationException if the
        /// id is null.
        /// </summary>
        public PrintFile Print(BookingSheetOfficialPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            _bookingSheetOrderPrintingRepository.Value.Save(this);

            return new PrintFile(BusinessLayerStateInternal.Instance.PrintEngine.Print(
                printTemplate,
                printEngineExportType,
                new PrintEngineParameter("BookingSheetOrderID", BookingSheetOrderInternalId.Value)),
                printTemplate,
                printEngineExportType,
                Customer);
        }

        /// <summary>
        /// Each id column is captured in a closure and resolved only when its property is first
        /// read, and a null id gives a null user, activity or codelist item without any lookup.
        /// Example: with FinalizedBy 42 and CancelledBy null, FinalizedBy yields new User(42) on
        /// first access and CancelledBy yields null.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            var activityInternalId = readerRow.GetIntValue("ActivityId");
            // The cast gives both branches of the conditional the CustomerActivity type.
            _activity = new Lazy<CustomerActivity>(() => !activityInternalId.HasValue ? (CustomerActivity)null : new CustomerActivity(activityInternalId.Value));
            FinalizedDate = readerRow.GetDateTimeValue(@"DateFinalized");
            var finalizedBy = readerRow.GetIntValue(@"FinalizedBy");
            _finalizedBy = new Lazy<User>(() => finalizedBy == null ? (User)null : new User(finalizedBy.Value));
            CancelledDate = readerRow.GetDateTimeValue(@"DateCancelled");
            var cancelledBy = readerRow.GetIntValue(@"CancelledBy");
            _cancelledBy = new Lazy<User>(() => cancelledBy == null ? (User)null : new User(cancelledBy.Value));
            BookingSheetPONumber = readerRow.GetStringValue(@"PONumber", true);
            var codelist1Key = readerRow.GetIntValue(@"Codelist1");
            var codelist2Key = readerRow.GetIntValue(@"Codelist2");
            var codelist3Key = readerRow.GetIntValue(@"Codelist3");
            var codelist4Key = readerRow.GetIntValue(@"Codelist4");
            var codelist5Key = readerRow.GetIntValue(@"Codelist5");
            var codelist6Key = readerRow.GetIntValue(@"Codelist6");
            // Each codelist column is looked up in its own codelist, BookingSheetOrderCodelist1
            // through BookingSheetOrderCodelist6, by the key stored in the header.
            _codelist1Value = new Lazy<CodelistItem>(() => codelist1Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist1, codelist1Key.Value));
            _codelist2Value = new Lazy<CodelistItem>(() => codelist2Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist2, codelist2Key.Value));
            _codelist3Value = new Lazy<CodelistItem>(() => codelist3Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist3, codelist3Key.Value));
            _codelist4Value = new Lazy<CodelistItem>(() => codelist4Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist4, codelist4Key.Value));
            _codelist5Value = new Lazy<CodelistItem>(() => codelist5Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist5, codelist5Key.Value));
            _codelist6Value = new Lazy<CodelistItem>(() => codelist6Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist6, codelist6Key.Value));
            // The reserved header columns are exposed under the TextField, IntegerField and
            // DecimalField names and their second variants.
            TextField = readerRow.GetStringValue(@"TextReserved", true);
            IntegerField = readerRow.GetIntValue(@"IntegerReserved");
            DecimalField = readerRow.GetDecimalValue(@"DecimalReserved");
            TextField2 = readerRow.GetStringValue(@"TextReserved2", true);
            IntegerField2 = readerRow.GetIntValue(@"IntegerReserved2");
            DecimalField2 = readerRow.GetDecimalValue(@"DecimalReserved2");
            ContactName = readerRow.GetStringValue(@"ContactName", true);
            ContactSignature = readerRow.GetBlobValue(@"ContactSignature", true);
            Note = readerRow.GetStringValue("Note", true);
            // ConfirmedRebate is inherited, and here it receives the summed row discount from the
            // query.
            ConfirmedRebate = readerRow.GetDecimalValue(@"ConfirmedRebate");
        }
    }
}

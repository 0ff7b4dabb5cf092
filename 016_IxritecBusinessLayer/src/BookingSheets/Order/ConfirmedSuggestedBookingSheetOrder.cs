/*
 * Loads one confirmed-suggested booking sheet order header by its internal id with a single query.
 * Plain fields are filled at once, while the activity, both users and the six codelist items are
 * wrapped in Lazy values that are resolved only when first read. The editing flow is ordered: Edit
 * must bind an activity before Save, and Save also needs a passing Validate and an order that has
 * not been canceled. Cancel hands the order to the repository and marks this instance so later
 * saves throw. Print persists through the printing repository before the print engine renders the
 * order by id.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.CostCenters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    /// <summary>
    /// Editable order of type ConfirmedSuggested whose header data comes from its own query, while
    /// recipients, incentive products and product groups are separate collections built around this
    /// instance.
    /// </summary>
    public class ConfirmedSuggestedBookingSheetOrder : EditableBookingSheetOrder, IConfirmedSuggestedBookingSheetOrder
    {
        /// <summary>
        /// Reads one header row. The left outer join keeps the header when no Appointment matches,
        /// and ActivityId is then NULL. Both rebates are correlated sums over the header's order
        /// rows, so a header with no rows gives NULL rather than 0.
        /// </summary>
        private const string BookingSheetOrderStatement =
@"
         select Appointment.APP_ID as ActivityId,
                BookingSheetOrderHeader.BSOH_DateSuggested as SuggestedDate,
                BookingSheetOrderHeader.BSOH_SuggestedBy as SuggestedBy,
                BookingSheetOrderHeader.BSOH_DateConfirmed as DateFinalized,
                BookingSheetOrderHeader.BSOH_ConfirmedBy as FinalizedBy,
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
                (select sum(BookingSheetOrderRow.BSOR_SuggestedDiscountValue)
                   from BookingSheetOrderRow
                  where BookingSheetOrderRow.BSOH_ID = BookingSheetOrderHeader.BSOH_ID) as SuggestedRebate,
                (select sum(BookingSheetOrderRow.BSOR_FinalDiscountValue)
                   from BookingSheetOrderRow
                  where BookingSheetOrderRow.BSOH_ID = BookingSheetOrderHeader.BSOH_ID) as ConfirmedRebate
         from BookingSheetOrderHeader
            left outer join Appointment
              on Appointment.APP_ID = BookingSheetOrderHeader.APP_ID
         where BookingSheetOrderHeader.BSOH_ID = @bookingSheetOrderHeader";


        /// <summary>
        /// Collections and repositories are wrapped in Lazy so nothing is built until a property or
        /// method first needs it.
        /// </summary>
        private readonly Lazy<BookingSheetOrderRecipientCollection> _editableBookingSheetOrderRecipientCollection;
        private readonly Lazy<EditableIncentiveProductCollection> _editableIncentiveProductCollection;
        private readonly Lazy<ConfirmedSuggestedBookingSheetOrderProductGroupCollection> _confirmedSuggestedBookingSheetOrderProductGroupCollection;
        private readonly Lazy<BookingSheetOrderRepository> _bookingSheetOrderRepository;
        private readonly Lazy<BookingSheetOrderPrintingRepository> _bookingSheetOrderPrintingRepository;
        /// <summary>
        /// The constructor sets this to true, and Validate throws while it is false.
        /// </summary>
        private readonly bool _isEdit;

        /// <summary>
        /// Set by Cancel only after the repository call returns, so a failed cancel leaves the
        /// order usable. Once set, Save, SaveRecipientsOnly and Cancel all throw.
        /// </summary>
        private bool _isCancel;
        /// <summary>
        /// Each setter swaps the loading Lazy for one that returns the assigned item, so an
        /// assigned value skips the database lookup entirely.
        /// </summary>
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;
        private Lazy<User> _suggestedBy;
        private Lazy<User> _finalizedBy;
        private Lazy<CustomerActivity> _activity;
        /// <summary>
        /// Set by the first Edit call; later Edit calls do nothing, and Save refuses to run while
        /// it is false.
        /// </summary>
        private bool _openEdit;

        internal ConfirmedSuggestedBookingSheetOrder(int bookingSheetOrderInternalId, User user, bool isFromPayment)
            : base(bookingSheetOrderInternalId, user, isFromPayment)
        {
            // The base constructor has already run at this point. ExecuteQueryTopOne yields null
            // when the id matches no header, and that case becomes a RecordNotFoundException.
            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                BookingSheetOrderStatement,
                true,
                new DbIntParameter("bookingSheetOrderHeader", bookingSheetOrderInternalId)))
            {
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }

            // The collections receive this instance, but the Lazy wrappers defer building them
            // until after the constructor has finished filling the header fields.
            _editableBookingSheetOrderRecipientCollection = new Lazy<BookingSheetOrderRecipientCollection>(() => new BookingSheetOrderRecipientCollection(this));
            _editableIncentiveProductCollection = new Lazy<EditableIncentiveProductCollection>(() => new EditableIncentiveProductCollection(this));
            _bookingSheetOrderRepository = new Lazy<BookingSheetOrderRepository>(() => new BookingSheetOrderRepository());
            _confirmedSuggestedBookingSheetOrderProductGroupCollection = new Lazy<ConfirmedSuggestedBookingSheetOrderProductGroupCollection>(() => new ConfirmedSuggestedBookingSheetOrderProductGroupCollection(this));
            _bookingSheetOrderPrintingRepository = new Lazy<BookingSheetOrderPrintingRepository>(() => new BookingSheetOrderPrintingRepository());
            _isEdit = true;
        }

        #region Public Properties

        /// <summary>
        /// Exposes the base class flag read-only.
        /// </summary>
        public bool SomeProductsWithWrongBudgetRemoved
        {
            get { return SomeProductsWithWrongBudgetRemovedInternal; }
        }

        public DateTime? SuggestedDate { get; private set; }
        public User SuggestedBy
        {
            // The first read resolves the user loaded from SuggestedBy, or null if that column was
            // NULL. The internal setter replaces the loader with a fixed value, so the stored id
            // is no longer consulted.
            get => _suggestedBy.Value;
            internal set => _suggestedBy = new Lazy<User>(() => value);
        }
        public DateTime? FinalizedDate { get; internal set; }
        public User FinalizedBy
        {
            // Works the same way as SuggestedBy, using the FinalizedBy column.
            get => _finalizedBy.Value;
            internal set => _finalizedBy = new Lazy<User>(() => value);
        }
        public decimal? SuggestedRebate { get; private set; }
        /// <summary>
        /// Holds the activity loaded from the joined appointment, or null when there is none, until
        /// Edit replaces it with the activity passed in.
        /// </summary>
        public CustomerActivity Activity
        {
            get { return _activity.Value; }
        }
        #endregion

        #region Public Editable Properties

        /// <summary>
        /// The getter returns the item looked up in BookingSheetOrderCodelist1 on first read; an
        /// assigned value replaces that lookup.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get => _codelist1Value.Value;
            set => _codelist1Value = new Lazy<CodelistItem>(() => value);
        }

        public CodelistItem Codelist2Value
        {
            get => _codelist2Value.Value;
            set => _codelist2Value = new Lazy<CodelistItem>(() => value);
        }

        public CodelistItem Codelist3Value
        {
            get => _codelist3Value.Value;
            set => _codelist3Value = new Lazy<CodelistItem>(() => value);
        }

        public CodelistItem Codelist4Value
        {
            get => _codelist4Value.Value;
            set => _codelist4Value = new Lazy<CodelistItem>(() => value);
        }

        public CodelistItem Codelist5Value
        {
            get => _codelist5Value.Value;
            set => _codelist5Value = new Lazy<CodelistItem>(() => value);
        }

        public CodelistItem Codelist6Value
        {
            get => _codelist6Value.Value;
            set => _codelist6Value = new Lazy<CodelistItem>(() => value);
        }

        /// <summary>
        /// These fields map one-to-one onto the header columns read in FillFieldsFromDataReader.
        /// </summary>
        public string BookingSheetPONumber { get; set; }
        public string TextField { get; set; }
        public int? IntegerField { get; set; }
        public decimal? DecimalField { get; set; }
        public string TextField2 { get; set; }
        public int? IntegerField2 { get; set; }
        public decimal? DecimalField2 { get; set; }
        public string ContactName { get; set; }
        public byte[] ContactSignature { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Each of these three collections is created on first access and reused afterwards.
        /// </summary>
        public BookingSheetOrderRecipientCollection BookingSheetOrderRecipients
        {
            get { return _editableBookingSheetOrderRecipientCollection.Value; }
        }

        public EditableIncentiveProductCollection EditableIncentiveProducts
        {
            get { return _editableIncentiveProductCollection.Value; }
        }

        public ConfirmedSuggestedBookingSheetOrderProductGroupCollection ProductGroups
        {
            get { return _confirmedSuggestedBookingSheetOrderProductGroupCollection.Value; }
        }


        /// <summary>
        /// Explicit interface member, so it can only be read through
        /// IConfirmedSuggestedBookingSheetOrder.
        /// </summary>
        bool IConfirmedSuggestedBookingSheetOrder.IsEdit
        {
            get { return _isEdit; }
        }

        #endregion

        #region Public ReadOnly Properties
        public override BookingSheetType Type
        {
            get { return BookingSheetType.ConfirmedSuggested; }
        }

        /// <summary>
        /// Lets code inside the assembly see whether Cancel has completed.
        /// </summary>
        internal bool IsCanceled
        {
            get { return _isCancel; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gives null rather than 0 when no filled confirmed group exists, which matches the SQL
        /// sum over no rows. For example, groups with confirmed rebates 10 and 2.5 give 12.5.
        /// </summary>
        void IConfirmedSuggestedBookingSheetOrder.RecalculateConfirmedRebate()
        {
            ConfirmedRebate = !ProductGroups.FilledConfirmedProductGroups.Any() ? null : (decimal?)ProductGroups.FilledConfirmedProductGroups.Sum(x => x.ConfirmedRebate);
        }

        /// <summary>
        /// Throws unless the order is in edit mode. Otherwise it delegates to ValidationRepository,
        /// whose result Save checks.
        /// </summary>
        public BookingSheetOrderValidation Validate()
        {
            if (!_isEdit)
            {
                throw new InvalidOperationException();
            }

            return ValidationRepository.GetSheetOrderValidation(this);
        }

        /// <summary>
        /// Only the first call has any effect. Activity must be assigned before ChangeTracking
        /// because that call reads Activity. Tracking uses the definition's cost center and falls
        /// back to its parent when that is null, and pricing is initialized last.
        /// </summary>
        public override void Edit(CustomerActivity activity)
        {
            if (!_openEdit)
            {
                _openEdit = true;

                _activity = new Lazy<CustomerActivity>(() => activity);

                CostCentersContext.Current.CostCenterTracking.ChangeTracking(
                    BookingSheetDefinition.CostCenter ?? BookingSheetDefinition.ParentCostCenter, Activity);

                BookingSheetPricingRepository.InitializePricing();
            }
        }

        /// <summary>
        /// The checks run in this order: canceled, then validation, then edit state. Validate
        /// therefore runs even on an order that Edit never opened. The repository's returned order
        /// is passed back to the caller, and the user is taken from the activity bound by Edit.
        /// </summary>
        public ConfirmedSuggestedBookingSheetOrder Save()
        {
            if (_isCancel)
            {
                throw new InvalidOperationException();
            }

            if (!Validate().Result)
            {
                throw new InvalidOperationException();
            }

            if (!_openEdit)
            {
                throw new InvalidOperationException("Order isn't prepare for edit!");
            }

            return _bookingSheetOrderRepository.Value.Save(this, Activity.User, Activity);
        }

        /// <summary>
        /// Persists recipients only, with no validation and no Edit requirement; only a canceled
        /// order is refused.
        /// </summary>
        public void SaveRecipientsOnly()
        {
            if (_isCancel)
            {
                throw new InvalidOperationException();
            }
            _bookingSheetOrderRepository.Value.SaveRecipients(this);
        }

        /// <summary>
        /// A null activity throws when activity.User is read, before the repository is called. The
        /// flag is set only after the repository returns, so an exception leaves the order
        /// uncanceled.
        /// </summary>
        public FinalConfirmedSuggestedBookingSheetOrder Cancel(CustomerActivity activity)
        {
            if (_isCancel)
            {
                throw new InvalidOperationException();
            }

            FinalConfirmedSuggestedBookingSheetOrder bookingSheet = _bookingSheetOrderRepository.Value.Cancel(this, activity.User, activity);

            _isCancel = true;

            return bookingSheet;
        }

        /// <summary>
        /// The order is saved through the printing repository before rendering. When
        /// BookingSheetOrderInternalId is null, the id is fetched for the activity's user. Activity
        /// must not be null here, or reading Activity.User throws.
        /// </summary>
        public PrintFile Print(BookingSheetSuggestedPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            _bookingSheetOrderPrintingRepository.Value.Save(this, Activity);
            return Print(BookingSheetOrderInternalId ?? GetBookingSheetOrderInternalId(Activity.User), printTemplate, printEngineExportType, Activity.Customer);
        }

        /// <summary>
        /// Passes the id to the print engine as the BookingSheetOrderID parameter. The engine
        /// output is wrapped in a PrintFile together with the template, export type and customer.
        /// </summary>
        private static PrintFile Print(int bookingSheetOrderInternalId, BookingSheetSuggestedPrintTemplate printTemplate, PrintEngineExportType printEngineExportType, Customer customer)
        {
            return new PrintFile(BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType, new PrintEngineParameter("BookingSheetOrderID", bookingSheetOrderInternalId)), printTemplate, printEngineExportType, customer);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Every column is copied into locals before any Lazy is created, because the reader is
        /// disposed when the constructor's using block ends. The lambdas close over these copied
        /// values, never over the reader.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A NULL appointment id makes the deferred activity resolve to null instead of
            // constructing a CustomerActivity.
            int? activityInternalId = readerRow.GetIntValue("ActivityId");
            _activity = new Lazy<CustomerActivity>(() =>
            {
                if (!activityInternalId.HasValue)
                {
                    return null;
                }

                return new CustomerActivity(activityInternalId.Value);
            });

            SuggestedDate = readerRow.GetDateTimeValue("SuggestedDate");
            // Only the id is read now; the User object is built on first access of SuggestedBy.
            int? suggestedBy = readerRow.GetIntValue("SuggestedBy");
            _suggestedBy = new Lazy<User>(() =>
            {
                if (!suggestedBy.HasValue)
                {
                    return null;
                }

                return new User(suggestedBy.Value);
            });

            FinalizedDate = readerRow.GetDateTimeValue("DateFinalized");
            int? finalizedBy = readerRow.GetIntValue("FinalizedBy");
            _finalizedBy = new Lazy<User>(() =>
            {
                if (!finalizedBy.HasValue)
                {
                    return null;

                }

                return new User(finalizedBy.Value);
            });

            BookingSheetPONumber = readerRow.GetStringValue("PONumber", true);

            // All six keys are read eagerly, while the reader is still open, even though the items
            // themselves load later.
            int? codelist1Key = readerRow.GetIntValue("Codelist1");
            int? codelist2Key = readerRow.GetIntValue("Codelist2");
            int? codelist3Key = readerRow.GetIntValue("Codelist3");
            int? codelist4Key = readerRow.GetIntValue("Codelist4");
            int? codelist5Key = readerRow.GetIntValue("Codelist5");
            int? codelist6Key = readerRow.GetIntValue("Codelist6");

            // Each slot looks up its key in its own codelist, BookingSheetOrderCodelist1 through
            // 6, and a NULL key resolves to null.
            _codelist1Value = new Lazy<CodelistItem>(() =>
                {
                    if (!codelist1Key.HasValue)
                    {
                        return null;
                    }

                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist1, codelist1Key.Value);
                });


            _codelist2Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist2Key.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist2, codelist2Key.Value);
            });

            _codelist3Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist3Key.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist3, codelist3Key.Value);
            });

            _codelist4Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist4Key.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist4, codelist4Key.Value);
            });

            _codelist5Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist5Key.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist5, codelist5Key.Value);
            });

            _codelist6Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist6Key.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist6, codelist6Key.Value);
            });

            TextField = readerRow.GetStringValue("TextReserved", true);
            IntegerField = readerRow.GetIntValue("IntegerReserved");
            DecimalField = readerRow.GetDecimalValue("DecimalReserved");
            TextField2 = readerRow.GetStringValue("TextReserved2", true);
            IntegerField2 = readerRow.GetIntValue("IntegerReserved2");
            DecimalField2 = readerRow.GetDecimalValue("DecimalReserved2");
            ContactName = readerRow.GetStringValue("ContactName", true);
            ContactSignature = readerRow.GetBlobValue("ContactSignature", true);
            Note = readerRow.GetStringValue("Note", true);

            // Both rebates stay null when the order has no rows, since the query's sums return
            // NULL in that case.
            SuggestedRebate = readerRow.GetDecimalValue("SuggestedRebate");
            ConfirmedRebate = readerRow.GetDecimalValue("ConfirmedRebate");
        }
        #endregion
    }
}

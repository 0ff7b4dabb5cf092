#region

using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Users;

#endregion

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    /// <summary>
    ///     Represents suggested booking sheet order
    /// </summary>
    public class SuggestedBookingSheetOrder : EditableBookingSheetOrder
    {
        #region Private BookingSheetOrder header statement

        /// <summary>
        ///     Query to get another booking sheet order attributes
        /// </summary>
        private const string BookingSheetOrderStatement = @"
         select Appointment.APP_ID as ActivityId,
                BookingSheetOrderHeader.BSOH_DateSuggested as SuggestedDate,
                BookingSheetOrderHeader.BSOH_SuggestedBy as SuggestedBy,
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
                  where BookingSheetOrderRow.BSOH_ID = BookingSheetOrderHeader.BSOH_ID) as SuggestedRebate
         from BookingSheetOrderHeader
            left outer join Appointment
              on Appointment.APP_ID = BookingSheetOrderHeader.APP_ID
         where BookingSheetOrderHeader.BSOH_ID = @bookingSheetOrderHeader";

        #endregion

        #region Private fields

        private readonly Lazy<BookingSheetOrderRecipientCollection> _editableBookingSheetOrderRecipientCollection;
        private readonly Lazy<EditableIncentiveProductCollection> _editableIncentiveProductCollection;
        private readonly Lazy<SuggestedBookingSheetOrderProductGroupCollection>
            _suggestedBookingSheetOrderProductGroupCollection;

        private readonly Lazy<BookingSheetOrderRepository> _bookingSheetOrderRepository;
        private readonly Lazy<BookingSheetOrderPrintingRepository> _bookingSheetOrderPrintingRepository;
        private Lazy<CustomerActivity> _activity;
        private Lazy<User> _suggestedBy;
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;

        private bool _isCancel;
        private bool _openEdit;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SuggestedBookingSheetOrder" /> class.
        /// </summary>
        /// <param name="suggestedBookingSheetDefinition">The suggested booking sheet definition.</param>
        /// <param name="customer">The customer.</param>
        /// <param name="user">The user</param>
        internal SuggestedBookingSheetOrder(SuggestedBookingSheetDefinition suggestedBookingSheetDefinition, Customer customer, User user)
             : base(suggestedBookingSheetDefinition, customer, user, false)
        {
            // A new order is refused when the customer's data for the definition's sales team
            // marks its booking sheets as blocked. The check runs after the base constructor.
            if (customer.GetSTData(suggestedBookingSheetDefinition.SalesTeam).HasBookingSheetsBlocked)
            {
                throw new InvalidOperationException("Can not add booking sheet because customer has blocking bookingSheets!");
            }

            // The suggested definition is stored through the base property, so
            // SuggestedBookingSheetDefinition can cast it back.
            BookingSheetDefinition = suggestedBookingSheetDefinition;

            // A new order starts with no codelist values, user or activity. Lazies returning null
            // keep the getters null-safe until the setters replace them.
            _codelist1Value = new Lazy<CodelistItem>(() => null);
            _codelist2Value = new Lazy<CodelistItem>(() => null);
            _codelist3Value = new Lazy<CodelistItem>(() => null);
            _codelist4Value = new Lazy<CodelistItem>(() => null);
            _codelist5Value = new Lazy<CodelistItem>(() => null);
            _codelist6Value = new Lazy<CodelistItem>(() => null);

            _editableBookingSheetOrderRecipientCollection = new Lazy<BookingSheetOrderRecipientCollection>(() => new BookingSheetOrderRecipientCollection(this));
            _editableIncentiveProductCollection = new Lazy<EditableIncentiveProductCollection>(() => new EditableIncentiveProductCollection(this));
            _bookingSheetOrderRepository = new Lazy<BookingSheetOrderRepository>(() => new BookingSheetOrderRepository());
            _suggestedBookingSheetOrderProductGroupCollection =
                new Lazy<SuggestedBookingSheetOrderProductGroupCollection>(() => new SuggestedBookingSheetOrderProductGroupCollection(this));
            _bookingSheetOrderPrintingRepository = new Lazy<BookingSheetOrderPrintingRepository>(() => new BookingSheetOrderPrintingRepository());

            _suggestedBy = new Lazy<User>(() => null);
            _activity = new Lazy<CustomerActivity>(() => null);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SuggestedBookingSheetOrder" /> class.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The booking sheet order internal id.</param>
        /// <param name="user">The user.</param>
        /// <param name="isFromPayment">Payment flag.</param>
        /// <exception cref="Ixritec.BusinessLayer.Infrastructure.RecordNotFoundException"></exception>
        internal SuggestedBookingSheetOrder(int bookingSheetOrderInternalId, User user, bool isFromPayment) : base(bookingSheetOrderInternalId, user, isFromPayment)
        {
            // The header query reads optional columns that the base constructor does not load. The
            // suggested rebate is the sum of the row suggested discounts, and it is null when the
            // order has no rows.
            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetOrderStatement, true,
                        new DbIntParameter("bookingSheetOrderHeader", bookingSheetOrderInternalId)))
            {
                // A missing header row means the id does not exist, so construction is aborted.
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }

            // The collections and repositories are created after the fields are filled. They are
            // built lazily on first access, so they see the loaded values.
            _editableBookingSheetOrderRecipientCollection = new Lazy<BookingSheetOrderRecipientCollection>(() => new BookingSheetOrderRecipientCollection(this));
            _editableIncentiveProductCollection = new Lazy<EditableIncentiveProductCollection>(() => new EditableIncentiveProductCollection(this));
            _bookingSheetOrderRepository = new Lazy<BookingSheetOrderRepository>(() => new BookingSheetOrderRepository());
            _suggestedBookingSheetOrderProductGroupCollection =
                new Lazy<SuggestedBookingSheetOrderProductGroupCollection>(() => new SuggestedBookingSheetOrderProductGroupCollection(this));
            _bookingSheetOrderPrintingRepository = new Lazy<BookingSheetOrderPrintingRepository>(() => new BookingSheetOrderPrintingRepository());
        }

        #endregion

        #region Event after booking sheet order save

        /// <summary>
        ///     Occurs when booking sheet is after save.
        /// </summary>
        internal event EventHandler AfterSaved;

        #endregion

        #region Public properties

        /// <summary>
        ///     Gets a value indicating whether [some products with wrong budget removed].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [some products with wrong budget removed]; otherwise, <c>false</c>.
        /// </value>
        public bool SomeProductsWithWrongBudgetRemoved
        {
            get { return SomeProductsWithWrongBudgetRemovedInternal; }
        }

        /// <summary>
        ///     Gets the suggested rebate.
        /// </summary>
        /// <value>The suggested rebate.</value>
        public decimal? SuggestedRebate { get; private set; }

        /// <summary>
        ///     Gets the suggested date.
        /// </summary>
        /// <value>The suggested date.</value>
        public DateTime? SuggestedDate { get; internal set; }

        /// <summary>
        ///     Gets the Customer Activity.
        /// </summary>
        /// <value>The activity.</value>
        public CustomerActivity Activity
        {
            get { return _activity.Value; }
        }

        /// <summary>
        ///     Gets the suggestedBy.
        /// </summary>
        /// <value>The suggestedBy.</value>
        public User SuggestedBy
        {
            // The setter wraps the given value in a new Lazy, so an assigned user replaces any
            // pending lookup from the database.
            get { return _suggestedBy.Value; }
            internal set
            { _suggestedBy = new Lazy<User>(() => value); }
        }

        /// <summary>
        ///     Gets the Codelist1Value item.
        /// </summary>
        /// <value>The Codelist1Value item.</value>
        public CodelistItem Codelist1Value
        {
            // Assigning a value discards the lazy lookup of the stored key. The same rule holds
            // for all six codelist properties.
            get { return _codelist1Value.Value; }
            set { _codelist1Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        ///     Gets the Codelist2 item.
        /// </summary>
        /// <value>The Codelist2 item.</value>
        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value.Value; }
            set
            { _codelist2Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        ///     Gets the Codelist3 item.
        /// </summary>
        /// <value>The Codelist3 item.</value>
        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value.Value; }
            set
            { _codelist3Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        ///     Gets the Codelist6 item.
        /// </summary>
        /// <value>The Codelist6 item.</value>
        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value.Value; }
            set
            { _codelist6Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        ///     Gets the Codelist4 item.
        /// </summary>
        /// <value>The Codelist4 item.</value>
        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value.Value; }
            set
            { _codelist4Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        ///     Gets the Codelist5 item.
        /// </summary>
        /// <value>The Codelist5 item.</value>
        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value.Value; }
            set
            { _codelist5Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        ///     Gets the booking sheet PO number.
        /// </summary>
        public string BookingSheetPONumber { get; set; }

        /// <summary>
        ///     Gets or sets the contact name.
        /// </summary>
        /// <value>The contact name.</value>
        public string ContactName { get; set; }

        /// <summary>
        ///     Gets or sets the contact signature.
        /// </summary>
        /// <value>The contact signature.</value>
        public byte[] ContactSignature { get; set; }

        /// <summary>
        ///     Gets or sets the text field on booking sheet .
        /// </summary>
        /// <value>The text field value.</value>
        public string TextField { get; set; }

        /// <summary>
        ///     Gets or sets the text field2 on booking sheet .
        /// </summary>
        /// <value>The text field value.</value>
        public string TextField2 { get; set; }

        /// <summary>
        ///     Gets or sets the integer field on booking sheet .
        /// </summary>
        /// <value>The text integer value.</value>
        public int? IntegerField { get; set; }

        /// <summary>
        ///     Gets or sets the integer field on booking sheet .
        /// </summary>
        /// <value>The integer field2 value.</value>
        public int? IntegerField2 { get; set; }

        /// <summary>
        ///     Gets or sets the decimal field on booking sheet .
        /// </summary>
        /// <value>The decimal field value.</value>
        public decimal? DecimalField { get; set; }

        /// <summary>
        ///     Gets or sets the decimal field2 on booking sheet .
        /// </summary>
        /// <value>The decimal value field2.</value>
        public decimal? DecimalField2 { get; set; }

        /// <summary>
        ///     Gets or sets the note.
        /// </summary>
        /// <value>The note.</value>
        public string Note { get; set; }

        /// <summary>
        ///     Gets or sets the type of the booking sheet.
        /// </summary>
        /// <value>The type of the booking sheet.</value>
        public override BookingSheetType Type
        {
            get { return BookingSheetType.Suggested; }
        }

        /// <summary>
        ///     Gets the recipients.
        /// </summary>
        /// <value>The recipients.</value>
        public BookingSheetOrderRecipientCollection BookingSheetOrderRecipients
        {
            get { return _editableBookingSheetOrderRecipientCollection.Value; }
        }

        /// <summary>
        ///     Gets the editable incentive products.
        /// </summary>
        /// <value>The editable incentive products.</value>
        public EditableIncentiveProductCollection EditableIncentiveProducts
        {
            get { return _editableIncentiveProductCollection.Value; }
        }

        /// <summary>
        ///     Gets the product groups.
        /// </summary>
        /// <value>The product groups.</value>
        public SuggestedBookingSheetOrderProductGroupCollection ProductGroups
        {
            get { return _suggestedBookingSheetOrderProductGroupCollection.Value; }
        }

        #endregion

        #region Internal properties

        /// <summary>
        ///     Gets suggested booking sheet definition.
        /// </summary>
        /// <value>The suggested booking sheet definition.</value>
        internal SuggestedBookingSheetDefinition SuggestedBookingSheetDefinition
        {
            get { return BookingSheetDefinition as SuggestedBookingSheetDefinition; }
        }

        /// <summary>
        ///     Gets the save status.
        /// </summary>
        /// <value>The save status.</value>
        internal BookingSheetOrderStatus SaveStatus
        {
            get
            {
                // The status is Final as soon as at least one confirmed product group is filled,
                // and Suggested otherwise, including when there are no groups at all.
                if (ProductGroups.FilledConfirmedProductGroups.Count > 0)
                {
                    return BookingSheetOrderStatus.Final;
                }
                else
                {
                    return BookingSheetOrderStatus.Suggested;
                }
            }
        }

        #endregion

        #region Public method

        public override void Edit(CustomerActivity activity)
        {
            // Edit opens the order only once. Repeated calls while the order is already open are
            // ignored, and that includes a different activity passed in: the first activity stays
            // in use.
            if (!_openEdit)
            {
                _openEdit = true;

                // The loaded activity is replaced by the one passed in. Save and Print later use
                // its User, so passing a null activity makes them fail.
                _activity = new Lazy<CustomerActivity>(() => activity);

                // Cost-center tracking uses the definition's own cost center and falls back to the
                // parent cost center when none is set.
                CostCentersContext.Current.CostCenterTracking.ChangeTracking(BookingSheetDefinition.CostCenter ?? BookingSheetDefinition.ParentCostCenter, _activity.Value);

                // Pricing is initialized on every transition into edit mode, after tracking has
                // been switched to this activity.
                BookingSheetPricingRepository.InitializePricing();
            }
        }

        /// <summary>
        ///     Save suggested booking sheet with temporary identification.
        /// </summary>
        /// <returns>BookingSheetOrder.</returns>
        /// <exception cref="System.InvalidOperationException">Order isn't prepare for edit!</exception>
        public BookingSheetOrder Save()
        {
            if (_isCancel)
            {
                throw new InvalidOperationException();
            }

            // Validation runs before the edit check, so an order that is not open for edit but
            // fails validation throws without a message. It throws "Order isn't prepare for edit!"
            // only when validation passes.
            if (!Validate().Result)
            {
                throw new InvalidOperationException();
            }

            if (!_openEdit)
            {
                throw new InvalidOperationException("Order isn't prepare for edit!");
            }

            // The repository returns the stored order as a separate object. This instance keeps
            // its own state, and only the open-edit flag is reset.
            var bookingSheetOrder = _bookingSheetOrderRepository.Value.Save(this, Activity.User, Activity);

            // Closing the edit means a second Save on this instance throws until Edit is called
            // again. Edit in turn sets up tracking and pricing again only after this reset.
            _openEdit = false;

            // Subscribers receive the saved order as the sender, not this suggested order, and get
            // null event arguments.
            if (AfterSaved != null)
            {
                AfterSaved(bookingSheetOrder, null);
            }

            return bookingSheetOrder;
        }

        /// <summary>
        ///     Prints the specified print template. Leaves the orders values unchanged, this requires SaveOrder to be called prior to printing.
        /// </summary>
        /// <param name="printTemplate">The print template.</param>
        /// <param name="printEngineExportType">Type of the print engine export.</param>
        /// <returns>PrintFile object that wraps printed file, file name and PrintTemplate definition.</returns>
        /// <exception cref="System.InvalidOperationException">Order isn't prepare for edit!</exception>
        public PrintFile Print(BookingSheetSuggestedPrintTemplate printTemplate,
            PrintEngineExportType printEngineExportType)
        {
            // Printing is allowed outside an open edit only when the order already has an internal
            // id. A new order that was never opened for edit has nothing stored to print, so it
            // fails here.
            if (!_openEdit)
            {
                if (!(this.BookingSheetOrderInternalId != null))
                {
                    throw new InvalidOperationException("Order isn't prepare for edit!");
                }
            }

            // The printing repository stores the current values before the print engine runs,
            // because the engine reads the order from the database by its id, not from this
            // object. This call dereferences Activity, so an activity must be set, either by Edit
            // or by the loaded header.
            _bookingSheetOrderPrintingRepository.Value.Save(this, Activity);

            // An order that is already stored passes its own id. Otherwise the id is taken from
            // GetBookingSheetOrderInternalId for the activity's user, after the save above.
            var directPrintId = BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate,
                printEngineExportType, new PrintEngineParameter("BookingSheetOrderID", BookingSheetOrderInternalId != null? (int)BookingSheetOrderInternalId : GetBookingSheetOrderInternalId(Activity.User)));

            return new PrintFile(directPrintId, printTemplate, printEngineExportType, Customer);
        }

        /// <summary>
        ///     Save only recipients of booking sheet
        /// </summary>
        /// <exception cref="System.InvalidOperationException"></exception>
        public void SaveRecipientsOnly()
        {
            if (_isCancel)
            {
                throw new InvalidOperationException();
            }

            // Only the recipients are written. It needs neither an open edit nor a passing
            // validation, and only a cancelled order is refused.
            _bookingSheetOrderRepository.Value.SaveRecipients(this);
        }

        /// <summary>
        ///     Cancel the order
        /// </summary>
        /// <exception cref="System.InvalidOperationException"></exception>
        public FinalConfirmedSuggestedBookingSheetOrder Cancel(CustomerActivity activity)
        {
            // Cancel can succeed only once per instance. After it, Save and SaveRecipientsOnly
            // also throw. Edit and Print do not check the cancel flag.
            if (_isCancel)
            {
                throw new InvalidOperationException();
            }

            // The cancel flag is set only after the repository returns. If the repository throws,
            // the order stays uncancelled and the call can be retried.
            var bookingSheetOrder = _bookingSheetOrderRepository.Value.Cancel(this, activity.User, activity);

            _isCancel = true;

            return bookingSheetOrder;
        }

        /// <summary>
        ///     Validates the booking sheet order that is currently edited.
        /// </summary>
        /// <returns>Booking sheet order validation object where you can found general validation result and detailed messages.</returns>
        public BookingSheetOrderValidation Validate()
        {
            return ValidationRepository.GetSheetOrderValidation(this);
        }
        #endregion

        #region Internal methods

        /// <summary>
        ///     Recalculates the confirmed rebate.
        /// </summary>
        internal void RecalculateConfirmedRebate()
        {
            // Null, not zero, means nothing is confirmed. For example, groups with rebates 10 and
            // 5 give 15, while no filled groups give null.
            ConfirmedRebate = ProductGroups.FilledConfirmedProductGroups.Count <= 0
               ? (decimal?)null
               : ProductGroups.FilledConfirmedProductGroups.Sum(x => x.ConfirmedRebate);
        }

        /// <summary>
        ///     Recalculates the suggested rebate.
        /// </summary>
        internal void RecalculateSuggestedRebate()
        {
            // This follows the same rule for suggested groups, so a sheet with no filled suggested
            // groups reports null rather than 0.
            SuggestedRebate = ProductGroups.FilledSuggestedProductGroups.Count <= 0
               ? (decimal?)null
               : ProductGroups.FilledSuggestedProductGroups.Sum(x => x.SuggestedRebate);
        }

        #endregion

        #region Private methods

        /// <summary>
        ///     Fills the fields from data reader.
        /// </summary>
        /// <param name="readerRow">The reader row.</param>
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            SuggestedDate = readerRow.GetDateTimeValue("SuggestedDate");

            var suggestedBy = readerRow.GetIntValue("SuggestedBy");
            // The lookup is deferred, and a User is built from the stored id only when SuggestedBy
            // is first read. A null column gives a null user.
            _suggestedBy = new Lazy<User>(() =>
            {
                if (!suggestedBy.HasValue)
                {
                    return null;
                }

                return new User(suggestedBy.Value);
            });

            var activityInternalId = readerRow.GetIntValue("ActivityId");
            // The activity is loaded lazily as well. The join is a left outer join, so the id is
            // null when the order has no appointment, and Activity is then null until Edit sets
            // it.
            _activity = new Lazy<CustomerActivity>(() =>
            {
                if (!activityInternalId.HasValue)
                {
                    return null;
                }
                return new CustomerActivity(activityInternalId.Value);
            });

            BookingSheetPONumber = readerRow.GetStringValue("PONumber", true);

            var codelist1Key = readerRow.GetIntValue("Codelist1");
            var codelist2Key = readerRow.GetIntValue("Codelist2");
            var codelist3Key = readerRow.GetIntValue("Codelist3");
            var codelist4Key = readerRow.GetIntValue("Codelist4");
            var codelist5Key = readerRow.GetIntValue("Codelist5");
            var codelist6Key = readerRow.GetIntValue("Codelist6");

            // Each codelist key is resolved against its own codelist only when first read. A null
            // column gives a null item, and nothing is looked up.
            _codelist1Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist1Key.HasValue)
                {
                    return null;
                }

                return Codelists.CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist1, codelist1Key.Value);
            });

            _codelist2Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist2Key.HasValue)
                {
                    return null;
                }

                return Codelists.CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist2, codelist2Key.Value);
            });

            _codelist3Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist3Key.HasValue)
                {
                    return null;
                }

                return Codelists.CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist3, codelist3Key.Value);
            });

            _codelist4Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist4Key.HasValue)
                {
                    return null;
                }

                return Codelists.CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist4, codelist4Key.Value);
            });

            _codelist5Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist5Key.HasValue)
                {
                    return null;
                }

                return Codelists.CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist5, codelist5Key.Value);
            });

            _codelist6Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist6Key.HasValue)
                {
                    return null;
                }

                return Codelists.CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist6, codelist6Key.Value);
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

            // This overwrites the computed sum loaded from the database.
            // RecalculateSuggestedRebate later replaces it with the sum from the product groups.
            SuggestedRebate = readerRow.GetDecimalValue("SuggestedRebate");
        }
        #endregion
    }
}

/*
 * Loads one booking sheet order header by its internal id and exposes its activity, the suggesting
 * and finalizing users, six codelist values, reserved text/integer/decimal fields, contact data,
 * note and rebate totals. Users, activity, codelist items, child collections and repositories are
 * wrapped in Lazy, so they are only built or loaded when first read. Edit switches the order into
 * edit mode, and only then do the setters, Validate and Save work. Save also requires that the
 * order is not cancelled and that validation passes. Cancel marks the order cancelled, after which
 * Edit, Save, SaveRecipientsOnly and Cancel throw. Three flag properties each query the database
 * once to report order rows or incentive products whose product or packaging unit is no longer
 * available.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// A suggested booking sheet order that can be edited. It implements
   /// IConfirmedSuggestedBookingSheetOrder partly through explicit members (IsEdit,
   /// RecalculateConfirmedRebate), so those are reachable only through the interface.
   /// </summary>
   public class FinalSuggestedBookingSheetOrder : EditableBookingSheetOrder, IConfirmedSuggestedBookingSheetOrder
   {
      /// <summary>
      /// Returns one row for the header. The left outer join keeps the row when no Appointment
      /// matches, leaving ActivityId null. Each subquery sums a discount column over the order's
      /// rows, and SQL SUM over no rows gives null, so an order without rows yields null rebates
      /// rather than 0.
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
      /// Anti-join: a row is returned for each order row whose product/group pair has no
      /// BookingSheetProductAssignment, because the left join leaves PRD_ID null only then. Callers
      /// test only whether any row exists.
      /// </summary>
      private const string UnavailableProductsStatement =
         @"
         select 1
           from BookingSheetOrderRow
               left outer join BookingSheetProductAssignment
                 on BookingSheetProductAssignment.BSPG_ID = BookingSheetOrderRow.BSPG_ID
                and BookingSheetProductAssignment.PRD_ID = BookingSheetOrderRow.PRD_ID
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetProductAssignment.PRD_ID is null";

      /// <summary>
      /// Same anti-join pattern for the order's incentive products, matching those whose PRD_ID has
      /// no Product row.
      /// </summary>
      private const string UnavailableIncentiveProductsStatement =
         @"
         select 1
            from BookingSheetOrderIncentiveProduct
               left outer join Product 
               on BookingSheetOrderIncentiveProduct.PRD_ID = Product.PRD_ID
            where BookingSheetOrderIncentiveProduct.BSOH_ID = @bookingSheetOrderId
              and Product.PRD_ID is null";

      /// <summary>
      /// The inner join keeps only rows whose product is still assigned to its group. A row is then
      /// returned when its BSOR_PackagingUnit equals no ProdPackU name of that product. A null
      /// packaging unit never compares equal, so such rows also match.
      /// </summary>
      private const string UnavailableProductsZeroedSuggestedQtyStatement =
         @"
         select 1
           from BookingSheetOrderRow
               join BookingSheetProductAssignment
                 on BookingSheetProductAssignment.BSPG_ID = BookingSheetOrderRow.BSPG_ID
                and BookingSheetProductAssignment.PRD_ID = BookingSheetOrderRow.PRD_ID
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and not exists (select ProdPackU.PPU_Name
                              from ProdPackU
                             where ProdPackU.PRD_ID = BookingSheetOrderRow.PRD_ID
                               and ProdPackU.PPU_Name = BookingSheetOrderRow.BSOR_PackagingUnit)";

      #region Global variables

      /// <summary>
      /// The collections below are built from this order on first access, and the repositories are
      /// created once per instance.
      /// </summary>
      private readonly Lazy<BookingSheetOrderRecipientCollection> _editableBookingSheetOrderRecipientCollection;

      private readonly Lazy<EditableIncentiveProductCollection> _editableIncentiveProductCollection;

      private readonly Lazy<ConfirmedSuggestedBookingSheetOrderProductGroupCollection> _productGroups;

      private readonly Lazy<BookingSheetOrderRepository> _bookingSheetOrderRepository;

      private readonly Lazy<BookingSheetOrderPrintingRepository> _bookingSheetOrderPrintingRepository;

      /// <summary>
      /// The codelist fields are not readonly because each setter replaces the Lazy with one
      /// wrapping the new value.
      /// </summary>
      private Lazy<CodelistItem> _codelist1Value;

      private Lazy<CodelistItem> _codelist2Value;

      private Lazy<CodelistItem> _codelist3Value;

      private Lazy<CodelistItem> _codelist4Value;

      private Lazy<CodelistItem> _codelist5Value;

      private Lazy<CodelistItem> _codelist6Value;

      /// <summary>
      /// Set to true by Edit. It gates every property setter, Validate and Save.
      /// </summary>
      private bool _isEdit;

      /// <summary>
      /// Set by Cancel only after the repository cancel has returned.
      /// </summary>
      private bool _isCancel;

      private Lazy<User> _suggestedBy;

      private Lazy<User> _finalizedBy;

      /// <summary>
      /// The three nullable flags work as caches, where null means not queried yet. Once filled
      /// they are reused, so later database changes are not seen by this instance.
      /// </summary>
      private bool? _someProductsHaveSuggestedQtyReset;

      private bool? _someNotAvailableProductsRemoved;

      private bool? _someNotAvailableIncentiveProductsRemoved;
      
      private Lazy<CustomerActivity> _activity;

      private string _textField;

      private string _note;

      private byte[] _contactSignature;

      private decimal? _decimalField2;

      private string _contactName;

      private int? _integerField2;

      private string _textField2;

      private decimal? _decimalField;

      private int? _integerField;

      private string _PONumber;

      #endregion

      #region Constructors

      /// <summary>
      /// The base constructor runs first. Then the header row is read, and only after that are the
      /// Lazy collections and repositories set up. FillFieldsFromDataReader does not touch them, so
      /// this order is fine.
      /// </summary>
      internal FinalSuggestedBookingSheetOrder(int bookingSheetOrderInternalId, User user, bool isFromPayment)
         : base(bookingSheetOrderInternalId, user, isFromPayment)
      {
         using (var readerRow = DatabaseContext.Current.Database
            .ExecuteQueryTopOne(BookingSheetOrderStatement, true,
               new DbIntParameter("bookingSheetOrderHeader", bookingSheetOrderInternalId)))
         {
            // No header row with this id.
            if (readerRow == null)
               throw new RecordNotFoundException();

            FillFieldsFromDataReader(readerRow);
         }

         _editableBookingSheetOrderRecipientCollection = new Lazy<BookingSheetOrderRecipientCollection>(
            () => new BookingSheetOrderRecipientCollection(this));

          _editableIncentiveProductCollection =
           new Lazy<EditableIncentiveProductCollection>(() => new EditableIncentiveProductCollection(this));

         _bookingSheetOrderRepository = new Lazy<BookingSheetOrderRepository>(() => new BookingSheetOrderRepository());

         _productGroups = new Lazy<ConfirmedSuggestedBookingSheetOrderProductGroupCollection>(() =>
            new ConfirmedSuggestedBookingSheetOrderProductGroupCollection(this));

         _bookingSheetOrderPrintingRepository =
            new Lazy<BookingSheetOrderPrintingRepository>(() => new BookingSheetOrderPrintingRepository());
      }

      #endregion

      #region Public properties

      public DateTime? SuggestedDate { get; private set; }

      public User SuggestedBy
      {
         get { return _suggestedBy.Value; }
         // Wraps the given user in a Lazy that simply returns it, so the getter does not load a
         // User from the stored id.
         internal set { _suggestedBy = new Lazy<User>(() => value); }
      }

      public DateTime? FinalizedDate { get; internal set; }

      public User FinalizedBy
      {
         get { return _finalizedBy.Value; }
         internal set { _finalizedBy = new Lazy<User>(() => value); }
      }

      public decimal? SuggestedRebate { get; private set; }

      /// <summary>
      /// Delegates to the flag kept by the base class.
      /// </summary>
      public bool SomeProductsWithWrongBudgetRemoved
      {
         get { return SomeProductsWithWrongBudgetRemovedInternal; }
      }

      /// <summary>
      /// Each of the two queries runs at most once per instance. The result is true if either found
      /// a row. For example, if every order row is still assigned but one incentive product has no
      /// Product row, the first cache is false, the second true, and the property returns true.
      /// </summary>
      public bool SomeNotAvailableProductsRemoved
      {
         get
         {
            if (!_someNotAvailableProductsRemoved.HasValue)
            {
               using (var readerRow = DatabaseContext.Current.Database.ExecuteQuery(UnavailableProductsStatement,
                  false,
                  new DbIntParameter("bookingSheetOrderId", BookingSheetOrderInternalId)))
               {
                  _someNotAvailableProductsRemoved = readerRow.Any();
               }
            }

            if (!_someNotAvailableIncentiveProductsRemoved.HasValue)
            {
               using (var readerRow = DatabaseContext.Current.Database.ExecuteQuery(
                  UnavailableIncentiveProductsStatement, false,
                  new DbIntParameter("bookingSheetOrderId", BookingSheetOrderInternalId)))
               {
                  _someNotAvailableIncentiveProductsRemoved = readerRow.Any();
               }
            }

            return _someNotAvailableProductsRemoved.Value || _someNotAvailableIncentiveProductsRemoved.Value;
         }
      }

      /// <summary>
      /// Runs the packaging unit query once and caches whether any row matched.
      /// </summary>
      public bool SomeProductsHaveSuggestedQtyReset
      {
         get
         {
            if (!_someProductsHaveSuggestedQtyReset.HasValue)
            {
               using (var readerRow = DatabaseContext.Current.Database.ExecuteQuery(
                  UnavailableProductsZeroedSuggestedQtyStatement, false,
                  new DbIntParameter("bookingSheetOrderId", BookingSheetOrderInternalId)))
               {
                  _someProductsHaveSuggestedQtyReset = readerRow.Any();
               }
            }

            return _someProductsHaveSuggestedQtyReset.Value;
         }
      }

      /// <summary>
      /// Loaded from the header's ActivityId on first read unless Edit has replaced it. It is null
      /// when the header has no matching appointment.
      /// </summary>
      public CustomerActivity Activity
      {
         get { return _activity.Value; }
      }
      /// <summary>
      /// Each codelist getter resolves the item from the key read at load time on first access.
      /// Each setter throws InvalidOperationException until Edit has been called.
      /// </summary>
      public CodelistItem Codelist1Value
      {
         get { return _codelist1Value.Value; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _codelist1Value = new Lazy<CodelistItem>(() => value);
         }
      }
      public CodelistItem Codelist2Value
      {
         get { return _codelist2Value.Value; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _codelist2Value = new Lazy<CodelistItem>(() => value);
         }
      }
      public CodelistItem Codelist3Value
      {
         get { return _codelist3Value.Value; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _codelist3Value = new Lazy<CodelistItem>(() => value);
         }
      }
      public CodelistItem Codelist4Value
      {
         get { return _codelist4Value.Value; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _codelist4Value = new Lazy<CodelistItem>(() => value);
         }
      }
      public CodelistItem Codelist5Value
      {
         get { return _codelist5Value.Value; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _codelist5Value = new Lazy<CodelistItem>(() => value);
         }
      }
      public CodelistItem Codelist6Value
      {
         get { return _codelist6Value.Value; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _codelist6Value = new Lazy<CodelistItem>(() => value);
         }
      }
      /// <summary>
      /// This property and the scalar fields below follow the same rule: reads always work, and
      /// writes throw InvalidOperationException unless the order is in edit mode.
      /// </summary>
      public string BookingSheetPONumber
      {
         get { return _PONumber; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _PONumber = value;
         }
      }
      public string TextField
      {
         get { return _textField; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _textField = value;
         }
      }
      public int? IntegerField
      {
         get { return _integerField; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _integerField = value;
         }
      }
      public decimal? DecimalField
      {
         get { return _decimalField; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _decimalField = value;
         }
      }
      public string TextField2
      {
         get { return _textField2; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _textField2 = value;
         }
      }
      public int? IntegerField2
      {
         get { return _integerField2; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _integerField2 = value;
         }
      }
      public decimal? DecimalField2
      {
         get { return _decimalField2; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _decimalField2 = value;
         }
      }
      public string ContactName
      {
         get { return _contactName; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _contactName = value;
         }
      }
      public byte[] ContactSignature
      {
         get { return _contactSignature; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _contactSignature = value;
         }
      }
      public string Note
      {
         get { return _note; }
         set
         {
            if (!_isEdit)
               throw new InvalidOperationException();

            _note = value;
         }
      }
      /// <summary>
      /// Built on first access with this order as owner, as are the two collections that follow.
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
         get { return _productGroups.Value; }
      }



      /// <summary>
      /// Explicit interface member, so code holding the class type cannot read the edit flag
      /// directly.
      /// </summary>
      bool IConfirmedSuggestedBookingSheetOrder.IsEdit
      {
         get { return _isEdit; }
      }

      #endregion

      #region Public not readonly properties

      /// <summary>
      /// Fixed type for this class, whatever the loaded data.
      /// </summary>
      public override BookingSheetType Type
      {
         get { return BookingSheetType.FinalSuggested; }
      }

      #endregion

      #region Public methods



      /// <summary>
      /// Sets ConfirmedRebate to null when no confirmed product group is filled, and otherwise to
      /// the sum of their rebates. The emptiness check keeps "nothing filled" as null instead of
      /// the 0 that Sum would give. For example, filled groups with 5.00 and 2.50 give 7.50.
      /// </summary>
      void IConfirmedSuggestedBookingSheetOrder.RecalculateConfirmedRebate()
      {
         ConfirmedRebate = !ProductGroups.FilledConfirmedProductGroups.Any()
            ? (decimal?)null
            : ProductGroups.FilledConfirmedProductGroups.Sum(x => x.ConfirmedRebate);
      }

      /// <summary>
      /// Validation is only allowed in edit mode. The checks themselves are done by
      /// ValidationRepository.
      /// </summary>
      public BookingSheetOrderValidation Validate()
      {
         if (!_isEdit)
            throw new InvalidOperationException();

         return ValidationRepository.GetSheetOrderValidation(this);
      }

      /// <summary>
      /// The activity must be stored before ChangeTracking, because that call reads
      /// _activity.Value. Cost center tracking uses the definition's own cost center and falls back
      /// to its parent's when that is null. Pricing is initialised last.
      /// </summary>
      public override void Edit(CustomerActivity activity)
      {
         if (_isCancel)
            throw new InvalidOperationException();

         _isEdit = true;
         _activity = new Lazy<CustomerActivity>(() => activity);

         CostCentersContext.Current.CostCenterTracking.ChangeTracking(
            BookingSheetDefinition.CostCenter ?? BookingSheetDefinition.ParentCostCenter, _activity.Value);

         BookingSheetPricingRepository.InitializePricing();
      }

      /// <summary>
      /// The checks run in order: cancelled, not in edit mode, then failed validation. Each throws
      /// InvalidOperationException. The save uses the activity set by Edit and that activity's
      /// user.
      /// </summary>
      public ConfirmedSuggestedBookingSheetOrder Save()
      {
         if (_isCancel)
            throw new InvalidOperationException();

         if (!_isEdit)
            throw new InvalidOperationException();

         if (!Validate().Result)
            throw new InvalidOperationException();

         return _bookingSheetOrderRepository.Value.Save(this, Activity.User, Activity);
      }

      /// <summary>
      /// Unlike Save, this needs neither edit mode nor validation, only that the order is not
      /// cancelled.
      /// </summary>
      public void SaveRecipientsOnly()
      {
         if (_isCancel)
            throw new InvalidOperationException();

         _bookingSheetOrderRepository.Value.SaveRecipients(this);
      }

      /// <summary>
      /// The cancelled flag is set only after the repository call returns. If that call throws, the
      /// order stays uncancelled and Cancel may be called again.
      /// </summary>
      public FinalConfirmedSuggestedBookingSheetOrder Cancel(CustomerActivity activity)
      {
         if (_isCancel)
            throw new InvalidOperationException();

         var result = _bookingSheetOrderRepository.Value.Cancel(this, activity.User, activity);
         _isCancel = true;

         return result;
      }

      /// <summary>
      /// Print data is saved through the printing repository before the print engine runs. The
      /// BookingSheetOrderID parameter uses the internal id, or, when that is null, the id obtained
      /// through GetBookingSheetOrderInternalId for the activity's user.
      /// </summary>
      public PrintFile Print(BookingSheetSuggestedPrintTemplate printTemplate,
         PrintEngineExportType printEngineExportType)
      {
         _bookingSheetOrderPrintingRepository.Value.Save(this, Activity);
         return new PrintFile(
            BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType,
               new PrintEngineParameter("BookingSheetOrderID",
                  this.BookingSheetOrderInternalId ?? this.GetBookingSheetOrderInternalId(Activity.User))), printTemplate,
            printEngineExportType,
            this.Customer);
      }

      #endregion
     
      #region Private methods

      /// <summary>
      /// The ids are copied into locals so each Lazy captures its own key and loads the object only
      /// when first read. A null id yields a Lazy that returns null.
      /// </summary>
      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {
         var activityInternalId = readerRow.GetIntValue("ActivityId");
         this._activity = new Lazy<CustomerActivity>(() =>
            activityInternalId.HasValue
               ? new CustomerActivity(activityInternalId.Value)
               : null);
         this.SuggestedDate = readerRow.GetDateTimeValue("SuggestedDate");
         var suggestedBy = readerRow.GetIntValue("SuggestedBy");
         this._suggestedBy = new Lazy<User>(() => suggestedBy.HasValue ? new User(suggestedBy.Value) : null);
         this.FinalizedDate = readerRow.GetDateTimeValue("DateFinalized");
         var finalizedBy = readerRow.GetIntValue("FinalizedBy");
         this._finalizedBy =
            new Lazy<User>(() => finalizedBy.HasValue ? new User(finalizedBy.Value) : null);

         this._PONumber = readerRow.GetStringValue("PONumber", true);

         // Keys are read now, while the reader row is open; the codelist items are looked up later
         // in their matching codelist.
         var codelist1Key = readerRow.GetIntValue("Codelist1");
         var codelist2Key = readerRow.GetIntValue("Codelist2");
         var codelist3Key = readerRow.GetIntValue("Codelist3");
         var codelist4Key = readerRow.GetIntValue("Codelist4");
         var codelist5Key = readerRow.GetIntValue("Codelist5");
         var codelist6Key = readerRow.GetIntValue("Codelist6");

         this._codelist1Value = new Lazy<CodelistItem>(() => codelist1Key.HasValue
            ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist1, codelist1Key.Value)
            : null);
         this._codelist2Value = new Lazy<CodelistItem>(() => codelist2Key.HasValue
            ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist2, codelist2Key.Value)
            : null);
         this._codelist3Value = new Lazy<CodelistItem>(() => codelist3Key.HasValue
            ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist3, codelist3Key.Value)
            : null);
         this._codelist4Value = new Lazy<CodelistItem>(() => codelist4Key.HasValue
            ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist4, codelist4Key.Value)
            : null);
         this._codelist5Value = new Lazy<CodelistItem>(() => codelist5Key.HasValue
            ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist5, codelist5Key.Value)
            : null);
         this._codelist6Value = new Lazy<CodelistItem>(() => codelist6Key.HasValue
            ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist6, codelist6Key.Value)
            : null);

         this._textField = readerRow.GetStringValue("TextReserved", true);
         this._integerField = readerRow.GetIntValue("IntegerReserved");
         this._decimalField = readerRow.GetDecimalValue("DecimalReserved");
         this._textField2 = readerRow.GetStringValue("TextReserved2", true);
         this._integerField2 = readerRow.GetIntValue("IntegerReserved2");
         this._decimalField2 = readerRow.GetDecimalValue("DecimalReserved2");
         this._contactName = readerRow.GetStringValue("ContactName", true);
         this._contactSignature = readerRow.GetBlobValue("ContactSignature", true);
         this._note = readerRow.GetStringValue("Note", true);

         // Both totals come from the summed subqueries and are null when the order has no rows.
         SuggestedRebate = readerRow.GetDecimalValue("SuggestedRebate");
         ConfirmedRebate = readerRow.GetDecimalValue("ConfirmedRebate");
      }

      #endregion
   }
}

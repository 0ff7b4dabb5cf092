/*
 * Represents an official booking sheet order, either loaded from one BookingSheetOrderHeader row
 * or created new from an official definition and a customer. Related objects (recipients,
 * incentive products, product groups, codelist items, activity and finalizing user) sit in Lazy
 * wrappers, so each is built only when first read. Property setters replace the whole wrapper
 * rather than changing a held value. Save works only after Edit has recorded the activity,
 * switched cost center tracking and set up pricing. Save then validates, stores the order through
 * the repository and raises AfterSaved, while Print first stores print data through a separate
 * repository and then calls the print engine.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.PrintTemplates;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
     /// <summary>
     /// An editable order whose Type is always Official; saving, printing and cancelling go through
     /// the two lazily created repositories.
     /// </summary>
     public class OfficialBookingSheetOrder : EditableBookingSheetOrder
     {
          /// <summary>
          /// Each collection receives this order in its constructor and is created on the first
          /// read of its public property.
          /// </summary>
          private readonly Lazy<BookingSheetOrderRecipientCollection> _editableBookingSheetOrderRecipientCollection;
          private readonly Lazy<EditableIncentiveProductCollection> _editableIncentiveProductCollection;
          private readonly Lazy<OfficialBookingSheetOrderProductGroupCollection> _officialBookingSheetOrderProductGroupCollection;
          /// <summary>
          /// Both repositories are created on first use, so an order that is never saved, cancelled
          /// or printed never builds them.
          /// </summary>
          private readonly Lazy<BookingSheetOrderRepository> _bookingSheetOrderRepository;
          private readonly Lazy<BookingSheetOrderPrintingRepository> _bookingSheetOrderPrintingRepository;
          /// <summary>
          /// One wrapper per codelist slot; the loading constructor resolves the stored key only on
          /// first read, and the new-order constructor starts every slot as null.
          /// </summary>
          private Lazy<CodelistItem> _codelist1Value;
          private Lazy<CodelistItem> _codelist2Value;
          private Lazy<CodelistItem> _codelist3Value;
          private Lazy<CodelistItem> _codelist4Value;
          private Lazy<CodelistItem> _codelist5Value;
          private Lazy<CodelistItem> _codelist6Value;
          private Lazy<User> _finalizedBy;
          /// <summary>
          /// Set only after a successful Cancel; from then on Save, SaveRecipientsOnly and Cancel
          /// throw InvalidOperationException.
          /// </summary>
          private bool _isCancel;
          private Lazy<CustomerActivity> _activity;
     
          // this flag is needed to verify that the order has been prepared for editing (via Edit) before Save
          private bool _openEdit;
     
          /// <summary>
          /// Reads one header by id. The left outer join still returns the row when no Appointment
          /// matches, with ActivityId null. ConfirmedRebate sums the row discounts and is null when
          /// the header has no rows.
          /// </summary>
          const string BookingSheetOrderStatement = @"
         select Appointment.APP_ID as ActivityId,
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
                (select sum(BookingSheetOrderRow.BSOR_FinalDiscountValue)
                   from BookingSheetOrderRow
                  where BookingSheetOrderRow.BSOH_ID = BookingSheetOrderHeader.BSOH_ID) as ConfirmedRebate
         from BookingSheetOrderHeader
            left outer join Appointment
              on Appointment.APP_ID = BookingSheetOrderHeader.APP_ID
         where BookingSheetOrderHeader.BSOH_ID = @bookingSheetOrderHeader";

          /// <summary>
          /// Loads an existing order by its header id and fills the header fields from the single
          /// row the query returns.
          /// </summary>
          internal OfficialBookingSheetOrder(int bookingSheetOrderInternalId, User user, bool isFromPayment)
           : base(bookingSheetOrderInternalId, user, isFromPayment)
          {
               using (DbDataReaderRow databaseRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetOrderStatement,
                    true, new DbIntParameter("bookingSheetOrderHeader", bookingSheetOrderInternalId)))
               {
                    // No matching header row means the id is unknown, so the constructor fails
                    // instead of building an empty order.
                    if (databaseRow == null)
                         throw new RecordNotFoundException();

                    // This runs before the collections are wired up. FillFieldsFromDataReader only
                    // sets fields and lazy factories, so nothing here reads those collections yet.
                    FillFieldsFromDataReader(databaseRow);
               }

               _editableBookingSheetOrderRecipientCollection =
                    new Lazy<BookingSheetOrderRecipientCollection>(() => new BookingSheetOrderRecipientCollection(this));
               _editableIncentiveProductCollection =
                    new Lazy<EditableIncentiveProductCollection>(() => new EditableIncentiveProductCollection(this));
               _officialBookingSheetOrderProductGroupCollection =
                    new Lazy<OfficialBookingSheetOrderProductGroupCollection>(() => new OfficialBookingSheetOrderProductGroupCollection(this));
               _bookingSheetOrderRepository = new Lazy<BookingSheetOrderRepository>(() => new BookingSheetOrderRepository());
               _bookingSheetOrderPrintingRepository = new System.Lazy<BookingSheetOrderPrintingRepository>(() => new BookingSheetOrderPrintingRepository());
          }

          /// <summary>
          /// Creates a new, unsaved order for a customer from an official definition; the false
          /// passed to the base is the isFromPayment flag.
          /// </summary>
          internal OfficialBookingSheetOrder(OfficialBookingSheetDefinition officialBookingSheetDefinition, Customer customer, User user)
              : base(officialBookingSheetDefinition, customer, user, false)
          {
               // The check uses the customer's data for the definition's sales team only, so a
               // block in another sales team does not stop creation.
               if (customer.GetSTData(officialBookingSheetDefinition.SalesTeam).HasBookingSheetsBlocked)
                    throw new InvalidOperationException("Can not add booking sheet because customer has blocking bookingSheets!");

               // complete initialization
               BookingSheetDefinition = officialBookingSheetDefinition;

               // A new order has no stored codelist keys, so each slot returns null until a setter
               // assigns an item.
               _codelist1Value = new Lazy<CodelistItem>(() => null);
               _codelist2Value = new Lazy<CodelistItem>(() => null);
               _codelist3Value = new Lazy<CodelistItem>(() => null);
               _codelist4Value = new Lazy<CodelistItem>(() => null);
               _codelist5Value = new Lazy<CodelistItem>(() => null);
               _codelist6Value = new Lazy<CodelistItem>(() => null);

               _editableBookingSheetOrderRecipientCollection =
                    new Lazy<BookingSheetOrderRecipientCollection>(() => new BookingSheetOrderRecipientCollection(this));
               _editableIncentiveProductCollection =
                    new Lazy<EditableIncentiveProductCollection>(() => new EditableIncentiveProductCollection(this));
               _officialBookingSheetOrderProductGroupCollection =
                    new Lazy<OfficialBookingSheetOrderProductGroupCollection>(() => new OfficialBookingSheetOrderProductGroupCollection(this));
               _bookingSheetOrderRepository = new Lazy<BookingSheetOrderRepository>(() => new BookingSheetOrderRepository());
               _bookingSheetOrderPrintingRepository = new Lazy<BookingSheetOrderPrintingRepository>(() => new BookingSheetOrderPrintingRepository());

               // Activity stays null until Edit supplies one or the setter replaces it, and nobody
               // has finalized a new order yet.
               _activity = new Lazy<CustomerActivity>(() => null);
               _finalizedBy = new Lazy<User>(() => null);
          }

          /// <summary>
          /// Raised by Save with the saved order as sender and null event arguments.
          /// </summary>
          internal event EventHandler AfterSaved;

          public bool SomeProductsWithWrongBudgetRemoved
          {
               get { return SomeProductsWithWrongBudgetRemovedInternal; }
          }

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
          /// Filled from DateConfirmed when loading; only code inside this assembly can change it.
          /// </summary>
          public DateTime? FinalizedDate { get; internal set; }

          public CustomerActivity Activity
          {
               get { return _activity.Value; }
               // The setter wraps the given value in a new Lazy, which discards any pending
               // database lookup from loading.
               internal set { _activity = new Lazy<CustomerActivity>(() => value); }
          }

          public User FinalizedBy
          {
               get { return _finalizedBy.Value; }
               internal set { _finalizedBy = new Lazy<User>(() => value); }
          }

          public BookingSheetOrderRecipientCollection BookingSheetOrderRecipients
          {
               get { return _editableBookingSheetOrderRecipientCollection.Value; }
          }

          public EditableIncentiveProductCollection EditableIncentiveProducts
          {
               get { return _editableIncentiveProductCollection.Value; }
          }

          public OfficialBookingSheetOrderProductGroupCollection ProductGroups
          {
               get { return _officialBookingSheetOrderProductGroupCollection.Value; }
          }

          public override BookingSheetType Type
          {
               get { return BookingSheetType.Official; }
          }

          /// <summary>
          /// Reading resolves the lazy lookup at most once per wrapper; assigning, null included,
          /// replaces it so the stored key is no longer consulted.
          /// </summary>
          public CodelistItem Codelist1Value
          {
               get
               {
                    return _codelist1Value.Value;
               }
               set
               {
                    _codelist1Value = new Lazy<CodelistItem>(() => value);
               }
          }

          public CodelistItem Codelist2Value
          {
               get
               {
                    return _codelist2Value.Value;
               }
               set
               {
                    _codelist2Value = new Lazy<CodelistItem>(() => value);
               }
          }

          public CodelistItem Codelist3Value
          {
               get
               {
                    return _codelist3Value.Value;
               }
               set
               {
                    _codelist3Value = new Lazy<CodelistItem>(() => value);
               }
          }

          public CodelistItem Codelist4Value
          {
               get
               {
                    return _codelist4Value.Value;
               }
               set
               {
                    _codelist4Value = new Lazy<CodelistItem>(() => value);
               }
          }

          public CodelistItem Codelist5Value
          {
               get
               {
                    return _codelist5Value.Value;
               }
               set
               {
                    _codelist5Value = new Lazy<CodelistItem>(() => value);
               }
          }

          public CodelistItem Codelist6Value
          {
               get
               {
                    return _codelist6Value.Value;
               }
               set
               {
                    _codelist6Value = new Lazy<CodelistItem>(() => value);
               }
          }

          /// <summary>
          /// The as cast yields null if BookingSheetDefinition is not an
          /// OfficialBookingSheetDefinition.
          /// </summary>
          internal OfficialBookingSheetDefinition OfficialBookingSheetDefinition
          {
               get { return BookingSheetDefinition as OfficialBookingSheetDefinition; }
          }

          /// <summary>
          /// Saves the recipients of an existing editable booking sheet order.
          /// </summary>
          public void SaveRecipientsOnly()
          {
               // Recipients are stored without validation or the Edit requirement that Save
               // applies; only a cancelled order is rejected.
               if (_isCancel)
                    throw new InvalidOperationException();
               _bookingSheetOrderRepository.Value.SaveRecipients(this);
          }

          /// <summary>
          ///  prepars the booking sheet order for Save.
          /// </summary>
          public override void Edit(CustomerActivity activity)
          {
               // Only the first call has any effect. A later call with another activity is
               // ignored, so the activity, the cost center tracking and the pricing from the first
               // call remain.
               if (_openEdit)
                    return;

               _openEdit = true;
               _activity = new Lazy<CustomerActivity>(() => activity);
               // Tracking switches to the definition's own cost center, or to its parent cost
               // center when the definition has none.
               CostCentersContext.Current.CostCenterTracking.ChangeTracking(BookingSheetDefinition.CostCenter ?? BookingSheetDefinition.ParentCostCenter, _activity.Value);
               BookingSheetPricingRepository.InitializePricing();
          }

          public OfficialBookingSheetOrder Save()
          {
               if (_isCancel)
                    throw new InvalidOperationException();
               // Validation runs before the Edit check, so an invalid order that was never edited
               // fails on validation first. Both failures throw without a message.
               if (!Validate().Result)
                    throw new InvalidOperationException();

               if (!_openEdit) // see use of _openEdit field above
                    throw new InvalidOperationException("Order isn't prepare for edit!");
               // The saving user comes from the activity recorded by Edit, and the returned order
               // is what the method hands back, not necessarily this instance.
               var result = _bookingSheetOrderRepository.Value.Save(this, Activity.User, Activity);

               // The null check avoids invoking the event when nobody has subscribed.
               if (AfterSaved != null)
                    AfterSaved(result, null);

               return result;
          }

          /// <summary>
          /// prints the booking sheet order.
          /// </summary>
          public PrintFile Print(BookingSheetOfficialPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
          {
               // Only an order that has neither been opened for edit nor stored (no internal id
               // yet) is refused. An already stored order can be printed without Edit.
               if (!_openEdit && BookingSheetOrderInternalId == null)
                    throw new InvalidOperationException("Order isn't prepare for edit!");
               // Print data is written first, so the print engine, which receives only the order
               // id, can read it.
               _bookingSheetOrderPrintingRepository.Value.Save(this, Activity);
               var temporaryPrintFile =
                    BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType,
                         new PrintEngineParameter("BookingSheetOrderID", this.BookingSheetOrderInternalId ?? this.GetBookingSheetOrderInternalId(this.Activity.User)));
               return new PrintFile(temporaryPrintFile, printTemplate, printEngineExportType, Customer);
          }

          public FinalOfficialBookingSheetOrder Cancel(CustomerActivity activity)
          {
               if (_isCancel)
                    throw new InvalidOperationException();
               // The flag is set only after the repository call returns, so a failed cancel throws
               // and leaves the order still cancellable.
               var result = _bookingSheetOrderRepository.Value.Cancel(this, activity.User, activity);
               _isCancel = true;
               return result;
          }

          /// <summary>
          /// Save calls this too and checks its Result before saving.
          /// </summary>
          public BookingSheetOrderValidation Validate()
          {
               return ValidationRepository.GetSheetOrderValidation(this);
          }

          /// <summary>
          /// recalculates the confirmed rebate field as the total of the confirmed rebates on the product groups.
          /// </summary>
          internal void RecalculateConfirmedRebate()
          {
               // Only filled product groups count, so two filled groups with confirmed rebates 10
               // and 5 give 15. With no filled groups the field becomes null instead of a zero
               // total.
               ConfirmedRebate = ProductGroups.FilledProductGroups.Count > 0 ? ProductGroups.FilledProductGroups.Sum(x => x.ConfirmedRebate) : null;
          }

          /// <summary>
          /// Copies every header column into properties. Activity, finalizing user and codelist
          /// items get lazy factories, so their lookups run only on first read.
          /// </summary>
          private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
          {
               var activityInternalId = readerRow.GetIntValue("ActivityId");
               // A null ActivityId, as with no matching appointment, makes Activity return null
               // without constructing a CustomerActivity.
               _activity = new Lazy<CustomerActivity>(() => !activityInternalId.HasValue ? null : new CustomerActivity(activityInternalId.Value));
               this.FinalizedDate = readerRow.GetDateTimeValue("DateFinalized");
               var finalizedBy = readerRow.GetIntValue("FinalizedBy");
               _finalizedBy = new Lazy<User>(() => !finalizedBy.HasValue ? null : new User(finalizedBy.Value));
               this.BookingSheetPONumber = readerRow.GetStringValue("PONumber", true);
               // The keys are read into locals here so each lazy factory holds the value from this
               // row and not the reader, which is disposed after the constructor's using block.
               var codelist1Key = readerRow.GetIntValue("Codelist1");
               var codelist2Key = readerRow.GetIntValue("Codelist2");
               var codelist3Key = readerRow.GetIntValue("Codelist3");
               var codelist4Key = readerRow.GetIntValue("Codelist4");
               var codelist5Key = readerRow.GetIntValue("Codelist5");
               var codelist6Key = readerRow.GetIntValue("Codelist6");
               // Each slot is resolved against its own codelist id, so the same key in two slots
               // can return different items.
               _codelist1Value = new Lazy<CodelistItem>(() => !codelist1Key.HasValue
                    ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist1, codelist1Key.Value));
               _codelist2Value = new Lazy<CodelistItem>(() => !codelist2Key.HasValue
                    ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist2, codelist2Key.Value));
               _codelist3Value = new Lazy<CodelistItem>(() => !codelist3Key.HasValue
                    ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist3, codelist3Key.Value));
               _codelist4Value = new Lazy<CodelistItem>(() => !codelist4Key.HasValue
                    ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist4, codelist4Key.Value));
               _codelist5Value = new Lazy<CodelistItem>(() => !codelist5Key.HasValue
                    ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist5, codelist5Key.Value));
               _codelist6Value = new Lazy<CodelistItem>(() => !codelist6Key.HasValue
                    ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetOrderCodelist6, codelist6Key.Value));
               this.TextField = readerRow.GetStringValue("TextReserved", true);
               this.IntegerField = readerRow.GetIntValue("IntegerReserved");
               this.DecimalField = readerRow.GetDecimalValue("DecimalReserved");
               this.TextField2 = readerRow.GetStringValue("TextReserved2", true);
               this.IntegerField2 = readerRow.GetIntValue("IntegerReserved2");
               this.DecimalField2 = readerRow.GetDecimalValue("DecimalReserved2");
               this.ContactName = readerRow.GetStringValue("ContactName", true);
               // The signature is read as raw bytes and kept as they are, with no decoding.
               this.ContactSignature = readerRow.GetBlobValue("ContactSignature", true);
               this.Note = readerRow.GetStringValue("Note", true);
               // Takes the summed row discounts from the query; RecalculateConfirmedRebate later
               // overwrites it from the product groups.
               this.ConfirmedRebate = readerRow.GetDecimalValue("ConfirmedRebate");
          }
     }
}

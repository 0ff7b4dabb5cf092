/*
 * Loads one booking sheet order header of type FinalConfirmedSuggested by its internal id and
 * exposes its header fields, related users, activity, codelist items and child collections. The
 * constructor runs BookingSheetOrderStatement once, copies the scalar columns into properties and
 * captures foreign key ids in Lazy closures. Related objects are therefore only built when their
 * property is first read. Save and Print hand the whole object to repositories, and Print stores
 * the printing data before the print engine renders by order id.
 * ContainsSomeUnPaidProductsWithNonZeroRebateAndInaccessibleBudget runs its own query against the
 * order's sales team, customer and id.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.BookingSheets.Definition;
    using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
    using Ixritec.BusinessLayer.Codelists;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Infrastructure.Printing;
    using Ixritec.BusinessLayer.PrintTemplates;
    using Ixritec.BusinessLayer.Users;

    /// <summary>
    /// The order id, customer, definition and ConfirmedRebate used here are not declared in this
    /// class and come through BookingSheetOrder.
    /// </summary>
    public class FinalConfirmedSuggestedBookingSheetOrder : BookingSheetOrder
    {
        private const string BookingSheetOrderStatement = @"
         select Appointment.APP_ID as ActivityId,
                BookingSheetOrderHeader.BSOH_Status as Status,
                BookingSheetOrderHeader.BSOH_DateSuggested as SuggestedDate,
                BookingSheetOrderHeader.BSOH_SuggestedBy as SuggestedBy,
                BookingSheetOrderHeader.BSOH_DateConfirmed as DateFinalized,
                BookingSheetOrderHeader.BSOH_ConfirmedBy as FinalizedBy,
                BookingSheetOrderHeader.BSOH_DateCancelled as CancelledDate,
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
        /// These five readonly Lazy fields are assigned in the constructor after the header is
        /// loaded; each repository or collection is created only when first used.
        /// </summary>
        private readonly Lazy<ReadOnlyIncentiveProductCollection> _readOnlyIncentiveProducts;

        private readonly Lazy<BookingSheetOrderRecipientCollection> _bookingSheetOrderRecipientCollection;

        private readonly Lazy<FinalConfirmedSuggestedBookingSheetOrderProductGroupCollection> _finalConfirmedSuggestedBookingSheetOrderProductGroupCollection;

        private readonly Lazy<BookingSheetOrderPrintingRepository> _bookingSheetOrderPrintingRepository;

        private readonly Lazy<BookingSheetOrderRepository> _bookingSheetOrderRepository;

        /// <summary>
        /// Unlike the readonly fields, the activity, user and codelist Lazy fields are assigned in
        /// FillFieldsFromDataReader, and Activity and CancelledBy can later be replaced through
        /// their internal setters.
        /// </summary>
        private Lazy<CustomerActivity> _activity;

        private Lazy<User> _suggestedBy;

        private Lazy<User> _finalizedBy;

        private Lazy<User> _cancelledBy;

        private Lazy<CodelistItem> _codelist1Value;

        private Lazy<CodelistItem> _codelist2Value;

        private Lazy<CodelistItem> _codelist3Value;

        private Lazy<CodelistItem> _codelist4Value;

        private Lazy<CodelistItem> _codelist5Value;

        private Lazy<CodelistItem> _codelist6Value;

        /// <summary>
        /// The base constructor runs first, then the header query; a missing header throws
        /// RecordNotFoundException before any of the readonly Lazy fields is assigned.
        /// </summary>
        internal FinalConfirmedSuggestedBookingSheetOrder(int bookingSheetOrderInternalId,
                                                          User user,
                                                          bool isFromPayment)
            : base(bookingSheetOrderInternalId, user, isFromPayment)
        {
            // The returned row is disposed when the using block ends, which is why
            // FillFieldsFromDataReader copies every value out of it before then.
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

            // The collection lambdas capture this, so a collection built on first access sees the
            // header properties already filled in.
            _bookingSheetOrderRepository = new Lazy<BookingSheetOrderRepository>(() => new BookingSheetOrderRepository());

            _readOnlyIncentiveProducts = new Lazy<ReadOnlyIncentiveProductCollection>(() => new ReadOnlyIncentiveProductCollection(this));

            _bookingSheetOrderRecipientCollection = new Lazy<BookingSheetOrderRecipientCollection>(() => new BookingSheetOrderRecipientCollection(this));

            _finalConfirmedSuggestedBookingSheetOrderProductGroupCollection = new Lazy<FinalConfirmedSuggestedBookingSheetOrderProductGroupCollection>(() => new FinalConfirmedSuggestedBookingSheetOrderProductGroupCollection(this));

            _bookingSheetOrderPrintingRepository = new Lazy<BookingSheetOrderPrintingRepository>(() => new BookingSheetOrderPrintingRepository());
        }

        public DateTime? SuggestedDate { get; private set; }

        /// <summary>
        /// FinalizedDate and CancelledDate can be changed from within the assembly, while
        /// SuggestedDate stays as loaded.
        /// </summary>
        public DateTime? FinalizedDate { get; internal set; }

        public DateTime? CancelledDate { get; internal set; }

        /// <summary>
        /// Returns null when the header has no APP_ID; otherwise a CustomerActivity is built on the
        /// first read and reused after that.
        /// </summary>
        public CustomerActivity Activity
        {
            get
            {
                return _activity.Value;
            }

            internal set
            {
                // Swaps in a new Lazy that returns the given value, so the APP_ID read from the
                // header is no longer used for this instance.
                _activity = new Lazy<CustomerActivity>(() => value);
            }
        }

        public User SuggestedBy
        {
            get
            {
                return _suggestedBy.Value;
            }
        }

        public User FinalizedBy
        {
            get
            {
                return _finalizedBy.Value;
            }
        }

        /// <summary>
        /// Null when BSOH_CancelledBy is null; the internal setter replaces the loaded value in the
        /// same way Activity does.
        /// </summary>
        public User CancelledBy
        {
            get
            {
                return _cancelledBy.Value;
            }

            internal set
            {
                _cancelledBy = new Lazy<User>(() => value);
            }
        }

        public decimal? SuggestedRebate { get; private set; }

        /// <summary>
        /// Codelist1Value to Codelist6Value each look up their item on first read from the key in
        /// column BSOH_CL1 to BSOH_CL6, and return null when that column is null.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get
            {
                return _codelist1Value.Value;
            }
        }

        public CodelistItem Codelist2Value
        {
            get
            {
                return _codelist2Value.Value;
            }
        }

        public CodelistItem Codelist3Value
        {
            get
            {
                return _codelist3Value.Value;
            }
        }

        public CodelistItem Codelist4Value
        {
            get
            {
                return _codelist4Value.Value;
            }
        }

        public CodelistItem Codelist5Value
        {
            get
            {
                return _codelist5Value.Value;
            }
        }

        public CodelistItem Codelist6Value
        {
            get
            {
                return _codelist6Value.Value;
            }
        }

        public string BookingSheetPONumber { get; private set; }

        /// <summary>
        /// TextField, IntegerField and DecimalField hold BSOH_TReserved, BSOH_LReserved and
        /// BSOH_NReserved; the properties ending in 2 hold the columns ending in 2.
        /// </summary>
        public string TextField { get; private set; }

        public int? IntegerField { get; private set; }

        public decimal? DecimalField { get; private set; }

        public string TextField2 { get; private set; }

        public int? IntegerField2 { get; private set; }

        public decimal? DecimalField2 { get; private set; }

        public string ContactName { get; private set; }

        public byte[] ContactSignature { get; private set; }

        public string Note { get; private set; }

        public override BookingSheetType Type
        {
            get
            {
                return BookingSheetType.FinalConfirmedSuggested;
            }
        }

        /// <summary>
        /// Built on the first read with this order as its owner and reused afterwards; the same
        /// holds for ReadOnlyIncentiveProducts and BookingSheetOrderRecipients.
        /// </summary>
        public FinalConfirmedSuggestedBookingSheetOrderProductGroupCollection ProductGroups
        {
            get
            {
                return _finalConfirmedSuggestedBookingSheetOrderProductGroupCollection.Value;
            }
        }

        public ReadOnlyIncentiveProductCollection ReadOnlyIncentiveProducts
        {
            get
            {
                return _readOnlyIncentiveProducts.Value;
            }
        }

        public BookingSheetOrderRecipientCollection BookingSheetOrderRecipients
        {
            get
            {
                return _bookingSheetOrderRecipientCollection.Value;
            }
        }

        /// <summary>
        /// Hands the whole order to BookingSheetOrderRepository, which is created on the first
        /// Save.
        /// </summary>
        public void Save()
        {
            _bookingSheetOrderRepository.Value.Save(this);
        }

        /// <summary>
        /// The printing repository saves this order before the engine runs, and the engine receives
        /// only the BookingSheetOrderID parameter. Reading BookingSheetOrderInternalId.Value throws
        /// InvalidOperationException when the id is null. The engine result is wrapped in a
        /// PrintFile together with the template, export type and Customer.
        /// </summary>
        public PrintFile Print(BookingSheetSuggestedPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            _bookingSheetOrderPrintingRepository.Value.Save(this);

            return new PrintFile(
                BusinessLayerStateInternal.Instance.PrintEngine.Print(
                    printTemplate,
                    printEngineExportType,
                    new PrintEngineParameter("BookingSheetOrderID", BookingSheetOrderInternalId.Value)), 
                printTemplate,
                printEngineExportType,
                Customer);
        }

        /// <summary>
        /// Returns true when OrderUnPaidProductsWithInaccessibleBudgetStatement yields at least one
        /// row; only the existence of a row matters, and no columns are read. The sales team comes
        /// from BookingSheetDefinition, the customer and order id from this order, and the date
        /// from CurrentDateTime. user is dereferenced and must be non-null.
        /// </summary>
        public bool ContainsSomeUnPaidProductsWithNonZeroRebateAndInaccessibleBudget(User user)
        {
            bool some;

            using (DbDataReader dataReader = DatabaseContext.Current.Database.ExecuteQuery(
                OrderUnPaidProductsWithInaccessibleBudgetStatement,
                false,
                new DbIntParameter("salesTeamId", BookingSheetDefinition.SalesTeam.SalesTeamInternalId),
                new DbIntParameter("userId", user.UserInternalId),
                new DbIntParameter("customerId", Customer.CustomerInternalId),
                new DbIntParameter("bookingSheetOrderId", BookingSheetOrderInternalId),
                new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get())))
            {
                some = dataReader.Any();
            }

            return some;
        }

        /// <summary>
        /// Only scalar values and local id copies leave readerRow; the Lazy lambdas capture locals
        /// such as suggestedBy, not the row, so they still work after the row is disposed.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // ActivityId is null when the header has no matching Appointment, and Activity then
            // resolves to null.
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
            // Each user column follows the same pattern: read the nullable id now, build the User
            // on the first property read, and return null when the id was null.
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

            CancelledDate = readerRow.GetDateTimeValue("CancelledDate");
            int? cancelledBy = readerRow.GetIntValue("CancelledBy");
            _cancelledBy = new Lazy<User>(() =>
            {
                if (!cancelledBy.HasValue)
                {
                    return null;
                }

                return new User(cancelledBy.Value);
            });

            BookingSheetPONumber = readerRow.GetStringValue("PONumber", true);

            // All six keys are read into separate locals before any closure is built, so each
            // lambda keeps its own key. Codelist1Value always pairs BSOH_CL1 with
            // BookingSheetOrderCodelist1, and so on up to 6.
            int? codelist1Key = readerRow.GetIntValue("Codelist1");
            int? codelist2Key = readerRow.GetIntValue("Codelist2");
            int? codelist3Key = readerRow.GetIntValue("Codelist3");
            int? codelist4Key = readerRow.GetIntValue("Codelist4");
            int? codelist5Key = readerRow.GetIntValue("Codelist5");
            int? codelist6Key = readerRow.GetIntValue("Codelist6");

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
            // The signature is stored as the raw byte array from the BSOH_ContactSignature column,
            // unconverted.
            ContactSignature = readerRow.GetBlobValue("ContactSignature", true);
            Note = readerRow.GetStringValue("Note", true);
            // Both rebates come from the sums in the header query; ConfirmedRebate is not declared
            // in this class but is filled here from the same row.
            SuggestedRebate = readerRow.GetDecimalValue("SuggestedRebate");
            ConfirmedRebate = readerRow.GetDecimalValue("ConfirmedRebate");
        }
    }
}

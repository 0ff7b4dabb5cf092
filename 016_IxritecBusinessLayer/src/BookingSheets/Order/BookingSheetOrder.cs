/*
 * Represents one booking sheet order, created in memory from a definition, customer and user, or
 * loaded from the database by its header id. The loading path reads one header row joined to its
 * booking sheet. It copies the plain values at once, and it defers building the customer and the
 * matching definition subclass until they are first read. Shared codelist collections are built
 * once per process, and the label properties ask CustomLabelLoader on every read. Subclasses
 * supply the sheet type and may mark the order as an edit.
 */
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using System;
using System.Linq;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public abstract class BookingSheetOrder
    {
        /// <summary>
        /// Static Lazy fields shared by every order instance. Each collection is built on the first
        /// read of its matching Codelist PossibleValues property, and the default Lazy
        /// thread-safety mode builds it only once.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.BookingSheetOrderCodelist1));
        private static readonly Lazy<CodelistItemCollection> _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.BookingSheetOrderCodelist2));
        private static readonly Lazy<CodelistItemCollection> _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.BookingSheetOrderCodelist3));
        private static readonly Lazy<CodelistItemCollection> _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.BookingSheetOrderCodelist4));
        private static readonly Lazy<CodelistItemCollection> _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.BookingSheetOrderCodelist5));
        private static readonly Lazy<CodelistItemCollection> _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.BookingSheetOrderCodelist6));

        /// <summary>
        /// Both Lazy fields are replaced when an order is loaded from the database, so the
        /// definition and customer are only built when first read.
        /// </summary>
        private Lazy<BookingSheetDefinition> _bookingSheetDefinition;
        private Lazy<Customer> _customer;
        /// <summary>
        /// Set only by the loading path. A null value makes the Customer property return null.
        /// </summary>
        private int? _customerId;
        /// <summary>
        /// Comes from the definition in memory or from the header row when loaded, and falls back
        /// to 0 when the column is null.
        /// </summary>
        private int _bookingSheetInternalId;
        private readonly User _user;

        /// <summary>
        /// The definition must not be null because it is read at once, while the customer may be
        /// null. The values are wrapped in Lazy objects that are already resolved, and
        /// BookingSheetOrderInternalId stays null until a caller assigns it.
        /// </summary>
        internal BookingSheetOrder(BookingSheetDefinition definition, Customer customer, User user, bool isFromPayment)
        {
            _customer = new Lazy<Customer>(() => customer);

            IsFromPayment = isFromPayment;
            _bookingSheetInternalId = definition.BookingSheetDefinitionInternalId;
            _bookingSheetDefinition = new Lazy<BookingSheetDefinition>(() => definition);
            _user = user;
            ActiveDeploymentInternalId = definition.ActiveDeploymentInternalId;
        }

        /// <summary>
        /// Needs DatabaseContext.Current to be set. It throws RecordNotFoundException when no
        /// header row is found.
        /// </summary>
        internal BookingSheetOrder(int bookingSheetOrderInternalId, User user, bool isFromPayment)
        {
            var database = DatabaseContext.Current.Database;
            IsFromPayment = isFromPayment;
            _user = user;

            // The row is disposed when this block ends. FillFieldsFromDataReader copies every
            // value it needs into fields or locals first, and its Lazy lambdas never touch the
            // row, so building them later still works.
            using (var readerRow = database.ExecuteQueryTopOne(BookingSheetOrderStatement,
                true,
                new DbIntParameter("bookingSheetOrderHeader", bookingSheetOrderInternalId)))
            {
                if (readerRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(readerRow);
            }
        }

        /// <summary>
        /// The inner join drops a header whose BS_ID has no BookingSheet row, so that case also
        /// ends in RecordNotFoundException. BS_IntType decides which definition subclass gets
        /// built.
        /// </summary>
        const string BookingSheetOrderStatement =
          @"
         select BookingSheetOrderHeader.BSOH_ID as BookingSheetOrderHeaderInternalId,
                BookingSheetOrderHeader.BS_ID as BookingSheetInternalId,
                BookingSheetOrderHeader.CUS_ID as CustomerInternalId,
                BookingSheetOrderHeader.BSOH_SuggestedTotal as SuggestedTotal,
                BookingSheetOrderHeader.BSOH_FinalTotal as FinalTotal,
                BookingSheet.ST_ID as SalesTeamId,
                BookingSheet.BS_IntType as IntType,
                BookingSheetOrderHeader.AD_ID as ActiveDeploymentInternalId
         from BookingSheetOrderHeader
            join BookingSheet
              on BookingSheet.BS_ID = BookingSheetOrderHeader.BS_ID
         where BookingSheetOrderHeader.BSOH_ID = @bookingSheetOrderHeader";

        /// <summary>
        /// Returns a row for each unpaid order row with a positive final discount whose product
        /// assignment names a budget that has no usable territory assignment. Every condition sits
        /// in the ON clause of the left join to BudgetTerritoryAssignment, and the final WHERE
        /// keeps only rows where that join matched nothing. A missing Commitment gives a null
        /// TER_ID, and a budget from another sales team leaves Budget null, so both cases end up
        /// returned. With SpendableOnSubterritories = 1, the condition path LIKE parent path plus
        /// '%' lets a territory match itself and every territory whose TER_IDPath is a prefix of
        /// its path.
        /// </summary>
        internal const string OrderUnPaidProductsWithInaccessibleBudgetStatement =
          @"
         select 1
           from BookingSheetOrderRow
                   join BookingSheetProductAssignment
                     on BookingSheetProductAssignment.BSPG_ID = BookingSheetOrderRow.BSPG_ID
                    and BookingSheetProductAssignment.PRD_ID = BookingSheetOrderRow.PRD_ID
                    and BookingSheetProductAssignment.BUD_ID is not null
                  left outer join Commitment
                    on Commitment.BookingSheetOrder_BSOH_ID = BookingSheetOrderRow.BSOH_ID
                   and Commitment.BookingSheetOrder_BSPG_ID = BookingSheetProductAssignment.BSPG_ID
                   and Commitment.BookingSheetOrder_PRD_ID = BookingSheetProductAssignment.PRD_ID
                  left outer join Budget
                    on Budget.BUD_ID = BookingSheetProductAssignment.BUD_ID
                   and Budget.ST_ID = @salesTeamId
                  left outer join BudgetTerritoryAssignment 
                    on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
                   and BudgetTerritoryAssignment.TER_ID = Commitment.TER_ID
                   
             and ((BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                             from UserPrimaryTerritoriesView
                                                            where UserPrimaryTerritoriesView.USR_ID = @userId))
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select TerritoryUserSecondary.TER_ID
                                                                 from TerritoryUserSecondary
                                                                where TerritoryUserSecondary.USR_ID = @userId
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime)))
                 ))
                 or
                 (BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesParents.TER_ID
                                                              from UserPrimaryTerritoriesView                                                                                                                                          
                                                                   join Territory as UserPrimaryTerritoriesParents                                                                    
                                                                     on UserPrimaryTerritoriesView.TER_IDPath like UserPrimaryTerritoriesParents.TER_IDPath || '%'
                                                              where UserPrimaryTerritoriesView.USR_ID = @userId)
                     )
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select SecondaryTerritoryParents.TER_ID
                                                                 from TerritoryUserSecondary                                                                 
                                                                   join Territory as SecondaryTerritory                                                                             
                                                                     on SecondaryTerritory.TER_ID = TerritoryUserSecondary.TER_ID
                                                                   join Territory as SecondaryTerritoryParents                                                                    
                                                                     on SecondaryTerritory.TER_IDPath like SecondaryTerritoryParents.TER_IDPath || '%'
                                                              where TerritoryUserSecondary.USR_ID = @userId
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime))

                      )
                 )))
                   
         and (   (not exists(select 1
                               from CusTerr 
                              where CusTerr.CUS_ID = @customerId))
              or ((    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                   and BudgetTerritoryAssignment.TER_ID in (select CusTerr.TER_ID
                                                              from CusTerr
                                                             where CusTerr.CUS_ID = @customerId)
                  )
                  or
                  (    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                   and BudgetTerritoryAssignment.TER_ID in (select CustomerTerritoryParents.TER_ID
                                                              from CusTerr                                                                 
                                                                   join Territory as CustomerTerritory                                                                             
                                                                     on CustomerTerritory.TER_ID = CusTerr.TER_ID                                                                             
                                                                   join Territory as CustomerTerritoryParents                                                                    
                                                                     on CustomerTerritory.TER_IDPath like CustomerTerritoryParents.TER_IDPath || '%'
                                                              where CusTerr.CUS_ID = @customerId)
                  )
                 )
             )
                   and BudgetTerritoryAssignment.BTA_TerritoryAmount > 0
           where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
             and BookingSheetOrderRow.BSOR_Paid is null
             and BookingSheetOrderRow.BSOR_FinalDiscountValue > 0
             and BudgetTerritoryAssignment.BUD_ID is null";

        /// <summary>
        /// Each concrete subclass fixes this value.
        /// </summary>
        public abstract BookingSheetType Type { get; }

        /// <summary>
        /// False unless a subclass overrides it.
        /// </summary>
        public virtual bool IsEdit { get; } = false;
        /// <summary>
        /// Null for an order built in memory until it is assigned internally.
        /// </summary>
        public int? BookingSheetOrderInternalId { get; internal set; }
        public int? ActiveDeploymentInternalId { get; private set; }
        internal int BookingSheetInternalId => _bookingSheetInternalId;

        /// <summary>
        /// The setter swaps in an already-resolved Lazy, which discards any lazy build still
        /// pending from the loading path.
        /// </summary>
        public BookingSheetDefinition BookingSheetDefinition
        {
            get => _bookingSheetDefinition.Value;
            internal set => _bookingSheetDefinition = new Lazy<BookingSheetDefinition>(() => value);
        }

        /// <summary>
        /// The two totals are null when their columns are null. ConfirmedRebate is not filled by
        /// the loading path.
        /// </summary>
        public decimal? SuggestedValue { get; internal set; }
        public decimal? ConfirmedValue { get; internal set; }
        public decimal? ConfirmedRebate { get; internal set; }

        /// <summary>
        /// The first read triggers the Lazy construction of the collection, and later reads return
        /// that same shared instance.
        /// </summary>
        public static CodelistItemCollection Codelist1PossibleValues => _codelist1Collection.Value;
        public static CodelistItemCollection Codelist2PossibleValues => _codelist2Collection.Value;
        public static CodelistItemCollection Codelist3PossibleValues => _codelist3Collection.Value;
        public static CodelistItemCollection Codelist4PossibleValues => _codelist4Collection.Value;
        public static CodelistItemCollection Codelist5PossibleValues => _codelist5Collection.Value;
        public static CodelistItemCollection Codelist6PossibleValues => _codelist6Collection.Value;

        /// <summary>
        /// Each read calls CustomLabelLoader.GetLabel again, and these properties keep no value of
        /// their own.
        /// </summary>
        public static string Codelist1Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderCodelist1);
        public static string Codelist2Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderCodelist2);
        public static string Codelist3Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderCodelist3);
        public static string Codelist4Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderCodelist4);
        public static string Codelist5Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderCodelist5);
        public static string Codelist6Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderCodelist6);

        public static string TextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderText);
        public static string DecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderDecimal);
        public static string IntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderInteger);

        public static string TextFieldLabel2 => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderText2);
        public static string DecimalFieldLabel2 => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderDecimal2);
        public static string IntegerFieldLabel2 => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetOrderInteger2);

        /// <summary>
        /// On the loading path, the first read builds a Customer from the stored id and keeps it
        /// for this order.
        /// </summary>
        public Customer Customer => _customer.Value;
        internal User User => _user;
        internal bool IsFromPayment { get; }

        /// <summary>
        /// Returns the next id for the BookingSheetOrder table from a DatabaseIdGenerator created
        /// for the given user's device.
        /// </summary>
        protected int GetBookingSheetOrderInternalId(User user)
        {
            var tabIdGenerator = new DatabaseIdGenerator(user.Device);
            return tabIdGenerator.GetNextTabId(DatabaseTable.BookingSheetOrder);
        }

        /// <summary>
        /// Copies the header row into the fields. The definition and customer are left as Lazy
        /// factories to be built later.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            BookingSheetOrderInternalId = readerRow.GetIntValue("BookingSheetOrderHeaderInternalId");
            // A null booking sheet id becomes 0.
            _bookingSheetInternalId = readerRow.GetIntValue("BookingSheetInternalId") ?? default(int);
            var type = readerRow.GetStringValue("IntType", true);
            var converter = new BookingSheetTypeToDbValueConverter();
            // The converter turns the stored BS_IntType string into the BookingSheetType that the
            // switch below uses.
            var bookingSheetType = converter.Convert(type);
            // This lambda reads the Customer property when it runs, not when it is created. So it
            // uses the _customer Lazy assigned a few lines later, and building the definition also
            // builds the customer.
            _bookingSheetDefinition = new Lazy<BookingSheetDefinition>(() =>
            {
                BookingSheetDefinition definition = null;
                // Only Official and Suggested are handled here, and any other type leaves the
                // definition null.
                switch (bookingSheetType)
                {
                    case BookingSheetType.Official:
                        definition = new OfficialBookingSheetDefinition(_bookingSheetInternalId, Customer, _user);
                        break;

                    case BookingSheetType.Suggested:
                        definition = new SuggestedBookingSheetDefinition(_bookingSheetInternalId, Customer, _user);
                        break;
                }
                return definition;
            });
            // A null customer column leaves _customerId empty, so the customer factory below
            // returns null.
            _customerId = readerRow.GetIntValue("CustomerInternalId");
            _customer = new Lazy<Customer>(() =>
            {
                // Without an id, no Customer is constructed and the property returns null.
                if (!_customerId.HasValue)
                {
                    return null;
                }
                return new Customer(_customerId.Value);
            });
            // These values come from BSOH_SuggestedTotal and BSOH_FinalTotal.
            SuggestedValue = readerRow.GetDecimalValue("SuggestedTotal");
            ConfirmedValue = readerRow.GetDecimalValue("FinalTotal");
            // Overwrites any earlier value with the header's AD_ID, which may be null.
            ActiveDeploymentInternalId = readerRow.GetIntValue("ActiveDeploymentInternalId");
        }
    }
}

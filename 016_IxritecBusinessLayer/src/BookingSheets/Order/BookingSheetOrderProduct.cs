/*
 * Represents one product line of a booking sheet order by joining the booking sheet definition for
 * a product group and product with the order row stored for it, and exposes that line as a payment
 * item. The constructor first resolves the definition product and then loads the matching order
 * row; the row's names and totals overwrite the values taken from the definition. Product, default
 * unit, campaign and unit quantity are deferred through Lazy values. The budget is resolved once,
 * on first access, and the subclass's commitment is preferred when it has one. Static members
 * share codelist choices and custom labels across all instances, and equality is keyed on the
 * order, group and product ids.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   public abstract class BookingSheetOrderProduct : Payments.IPaymentItem
   {
      /// <summary>
      /// Fetches at most one stored row for this order, product group and product. The left outer
      /// join keeps the row even when the Product record is missing; ProductId then comes back
      /// null, and FillFieldsFromDataReader builds a Lazy that yields a null product.
      /// </summary>
      private const string BookingSheetOrderRowStatement = @"
         select Product.PRD_ID as ProductId,                
                BookingSheetOrderRow.BSOR_ProductName as ProductName,
                BookingSheetOrderRow.BSOR_ProductLongName as ProductLongName,
                BookingSheetOrderRow.BSOR_PackagingUnit as UnitName,
                BookingSheetOrderRow.BSOR_UnitPrice as BasePrice,
                BookingSheetOrderRow.BSOR_SuggestedTotal as SuggestedTotal,
                BookingSheetOrderRow.BSOR_FinalTotal as FinalTotal
         from BookingSheetOrderRow
            left outer join Product  
               on Product.PRD_ID = BookingSheetOrderRow.PRD_ID
         where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGroupId
            and BookingSheetOrderRow.PRD_ID = @productId";

      /// <summary>
      /// Six static Lazy collections, one per product assignment codelist, are shared by every
      /// instance. Each is loaded on the first read of its PossibleValues property, and
      /// System.Lazy's default mode builds it only once, even when several threads read it first at
      /// the same time.
      /// </summary>
      private static readonly System.Lazy<Codelists.CodelistItemCollection> Codelist1Collection =
         new System.Lazy<Codelists.CodelistItemCollection>(
            () => new Codelists.CodelistItemCollection(Codelists.CodelistItemId.BookingSheetProductAssignmentCodelist1));

      private static readonly System.Lazy<Codelists.CodelistItemCollection> Codelist2Collection =
         new System.Lazy<Codelists.CodelistItemCollection>(
            () => new Codelists.CodelistItemCollection(Codelists.CodelistItemId.BookingSheetProductAssignmentCodelist2));

      private static readonly System.Lazy<Codelists.CodelistItemCollection> Codelist3Collection =
         new System.Lazy<Codelists.CodelistItemCollection>(
            () => new Codelists.CodelistItemCollection(Codelists.CodelistItemId.BookingSheetProductAssignmentCodelist3));

      private static readonly System.Lazy<Codelists.CodelistItemCollection> Codelist4Collection =
         new System.Lazy<Codelists.CodelistItemCollection>(
            () => new Codelists.CodelistItemCollection(Codelists.CodelistItemId.BookingSheetProductAssignmentCodelist4));

      private static readonly System.Lazy<Codelists.CodelistItemCollection> Codelist5Collection =
         new System.Lazy<Codelists.CodelistItemCollection>(
            () => new Codelists.CodelistItemCollection(Codelists.CodelistItemId.BookingSheetProductAssignmentCodelist5));

      private static readonly System.Lazy<Codelists.CodelistItemCollection> Codelist6Collection =
         new System.Lazy<Codelists.CodelistItemCollection>(
            () => new Codelists.CodelistItemCollection(Codelists.CodelistItemId.BookingSheetProductAssignmentCodelist6));

      private readonly BookingSheets.Definition.BookingSheetProductGroup _bookingSheetProductGroup;
      private readonly BookingSheetOrder _bookingSheetOrder;
      /// <summary>
      /// Filled by an as-cast, so it is null when the order passed in is not an
      /// EditableBookingSheetOrder.
      /// </summary>
      private readonly EditableBookingSheetOrder _editableBookingSheetOrder;
      private readonly System.Lazy<Products.ProductPackage> _defaultUnit;
      private readonly System.Lazy<Campaigns.Campaign> _campaign;
      /// <summary>
      /// Not readonly because it has two possible sources. The constructor sets it from the
      /// definition product, or FillFieldsFromDataReader sets it from the row's ProductId when no
      /// definition product exists.
      /// </summary>
      private System.Lazy<Products.Product> _product;
      private System.Lazy<int> _bookingSheetUnitQty;

      /// <summary>
      /// A separate flag lets a null budget be cached too. Without it, the lookup in
      /// BudgetTerritoryAssignment would run again on every read that found nothing.
      /// </summary>
      private bool _budgetIsLoaded;
      private Budgets.Budget _budget;

      /// <summary>
      /// Supplied by each subclass. BudgetTerritoryAssignment reads its Budget before it falls back
      /// to a budget search.
      /// </summary>
      internal abstract Budgets.ReadOnlyBookingSheetCommitment ReadOnlyBookingSheetCommitment { get; }

      internal BookingSheetOrderProduct(
         BookingSheets.Definition.BookingSheetProductGroup bookingSheetProductGroup,
         BookingSheetOrder bookingSheetOrder,
         int productInternalId)
      {
         _bookingSheetProductGroup = bookingSheetProductGroup;
         _bookingSheetOrder = bookingSheetOrder;
         _editableBookingSheetOrder = bookingSheetOrder as EditableBookingSheetOrder;
         BookingSheetProductGroupInternalId = bookingSheetProductGroup.ProductGroupInternalId;
         ProductInternalId = productInternalId;

         // Must be assigned before the row query below, because FillFieldsFromDataReader checks it
         // to decide where the product comes from. It is null when the product is not part of the
         // sheet definition for this group.
         BookingSheetDefinitionProduct = BookingSheets.Definition.BookingSheetProduct.CheckIfExists(_bookingSheetProductGroup, productInternalId) ? new BookingSheets.Definition.BookingSheetProduct(_bookingSheetProductGroup, productInternalId) : null;

         if (BookingSheetDefinitionProduct != null)
         {
            _product = new System.Lazy<Products.Product>(() => this.BookingSheetDefinitionProduct.Product);

            // These names from the definition are provisional; if a stored order row is found
            // below, its names replace them.
            this.ProductName = BookingSheetDefinitionProduct.Product.Name;
            this.ProductLongName = BookingSheetDefinitionProduct.Product.LongName;
            this.BookingSheetSequenceNumber = BookingSheetDefinitionProduct.BookingSheetSequenceNumber;
            BudgetInternalId = this.BookingSheetDefinitionProduct.BudgetInternalId;
         }

         // The query parameters read BookingSheetProductGroupInternalId and ProductInternalId, so
         // both must be assigned above first. When no row is returned, the unit name and all three
         // price and total values stay null.
         using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetOrderRowStatement,
                                                                                    true,
                                                                                    new Infrastructure.Database.DbWrappers.DbIntParameter("bookingSheetOrderId", bookingSheetOrder.BookingSheetOrderInternalId),
                                                                                    new Infrastructure.Database.DbWrappers.DbIntParameter("productGroupId", this.BookingSheetProductGroupInternalId),
                                                                                    new Infrastructure.Database.DbWrappers.DbIntParameter("productId", this.ProductInternalId)))
         {
            if (readerRow != null)
            {
               FillFieldsFromDataReader(readerRow);
            }
         }

         // The default unit and the campaign both come only from the definition product and are
         // null without one; nothing is read from the definition until a caller asks for them.
         _defaultUnit = new System.Lazy<Products.ProductPackage>(
            () =>
            {
               if (BookingSheetDefinitionProduct == null)
               {
                  return null;
               }

               return BookingSheetDefinitionProduct.DefaultUnit;
            });

         _campaign = new System.Lazy<Campaigns.Campaign>(
            () =>
            {
               if (BookingSheetDefinitionProduct == null)
               {
                  return null;
               }

               return this.BookingSheetDefinitionProduct.Campaign;
            });

         // Only wires up a Lazy; the product package lookup happens on the first read of
         // BookingSheetUnitQty.
         this.CreateBookingSheetUnitQty();
      }

      public string ProductName { get; internal set; }

      public string ProductLongName { get; internal set; }

      public Products.Product Product
      {
         get { return _product.Value; }
      }

      public Products.ProductPackage DefaultUnit
      {
         get { return _defaultUnit.Value; }
      }

      public string UnitName { get; internal set; }

      public decimal? BasePrice { get; internal set; }

      public decimal? SuggestedValue { get; internal set; }

      public decimal? ConfirmedValue { get; internal set; }

      /// <summary>
      /// Null when the product has no definition entry, since it is set only in the constructor's
      /// definition branch.
      /// </summary>
      public int? BookingSheetSequenceNumber { get; private set; }

      public Campaigns.Campaign Campaign
      {
         get { return _campaign.Value; }
      }

      public Payments.PaymentItemType Type
      {
         get { return Payments.PaymentItemType.BookingSheet; }
      }

      public BookingSheets.Order.Repository.BookingSheetBasePriceDisplayUnit BasePriceDisplayUnit { get; internal set; }

      /// <summary>
      /// Set only from the definition product. A value here enables the fallback budget search in
      /// BudgetTerritoryAssignment.
      /// </summary>
      internal int? BudgetInternalId { get; private set; }

      internal Budgets.Budget BudgetTerritoryAssignment
      {
         get
         {
            // Evaluated once per instance. The flag is set before the lookup, so whatever is
            // found, including null, is kept for later reads.
            if (_budgetIsLoaded != true)
            {
               _budgetIsLoaded = true;

               // The two final subclasses take the budget only from their commitment and never
               // fall back to the search, so without a commitment they return null.
               if (this is FinalConfirmedSuggestedBookingSheetOrderProduct || this is FinalOfficialBookingSheetOrderProduct)
               {
                  if (ReadOnlyBookingSheetCommitment != null)
                  {
                     _budget = this.ReadOnlyBookingSheetCommitment.Budget;
                  }
               }
               else if(this.ReadOnlyBookingSheetCommitment != null)
               {
                  _budget = this.ReadOnlyBookingSheetCommitment.Budget;
               }
               else if (BudgetInternalId.HasValue == true)
               {
                  var budgetCollection = new Budgets.BudgetCollection(this._bookingSheetOrder.User, false);

                  _budget = budgetCollection.GetBudgetWithTopTerritoryForBookingSheetOrderProduct(
                     this, this._bookingSheetOrder.BookingSheetDefinition.SalesTeam, this._bookingSheetOrder.Customer, ProductInternalId);
               }
            }

            return _budget;
         }
      }

      internal BookingSheets.Definition.BookingSheetProduct BookingSheetDefinitionProduct { get; private set; }

      internal BookingSheetOrder BookingSheetOrder
      {
         get { return _bookingSheetOrder; }
      }

      internal int BookingSheetUnitQty
      {
         get
         {
            return _bookingSheetUnitQty.Value;
         }
      }

      internal int BookingSheetProductGroupInternalId { get; private set; }

      internal int ProductInternalId { get; private set; }

      /// <summary>
      /// Order id, underscore, then group and product ids joined by an underscore, e.g. order 12,
      /// group 3, product 45 gives "12_3_45".
      /// </summary>
      internal string Identifier
      {
         get
         {
            return _bookingSheetOrder.BookingSheetOrderInternalId + "_"
                   + this.BookingSheetProductGroupInternalId + "_" + ProductInternalId;
         }
      }

      internal System.Lazy<Codelists.CodelistItem> InternalCodelist1Value { get; set; }
      internal System.Lazy<Codelists.CodelistItem> InternalCodelist2Value { get; set; }
      internal System.Lazy<Codelists.CodelistItem> InternalCodelist3Value { get; set; }
      internal System.Lazy<Codelists.CodelistItem> InternalCodelist4Value { get; set; }
      internal System.Lazy<Codelists.CodelistItem> InternalCodelist5Value { get; set; }
      internal System.Lazy<Codelists.CodelistItem> InternalCodelist6Value { get; set; }

      internal string InternalTextField { get; set; }
      internal int? InternalIntegerField { get; set; }
      internal decimal? InternalDecimalField { get; set; }
      internal string InternalTextField2 { get; set; }
      internal int? InternalIntegerField2 { get; set; }
      internal decimal? InternalDecimalField2 { get; set; }

      internal decimal? OriginalConfirmedRebate { get; set; }

      /// <summary>
      /// Looks up the product package that matches the product group's unit and returns its
      /// quantity; for example, a package holding 12 items gives 12. With no product or no matching
      /// package, it yields 0 instead of failing.
      /// </summary>
      private void CreateBookingSheetUnitQty()
      {
         _bookingSheetUnitQty = new System.Lazy<int>(() =>
            {
               var package = Product != null ? Product.GetPackage(_bookingSheetProductGroup.Unit) : null;
               if (package == null)
               {
                  return 0;
               }

               return package.Qty;
            });
      }

      /// <summary>
      /// Each label property asks CustomLabelLoader on every read; nothing is cached in this class.
      /// </summary>
      public static string Codelist1Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCodelist1);
         }
      }

      public static string Codelist2Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCodelist2);
         }
      }

      public static string Codelist3Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCodelist3);
         }
      }

      public static string Codelist4Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCodelist4);
         }
      }

      public static string Codelist5Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCodelist5);
         }
      }

      public static string Codelist6Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCodelist6);
         }
      }

      public static string TextField1Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCustomText);
         }
      }

      public static string TextField2Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCustomText2);
         }
      }

      public static string DecimalField1Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCustomDecimal);
         }
      }

      public static string DecimalField2Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCustomDecimal2);
         }
      }

      public static string IntegerField1Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCustomInteger);
         }
      }

      public static string IntegerField2Label
      {
         get
         {
            return Codelists.CustomLabelLoader.GetLabel(Codelists.CustomLabel.BookingSheetProductCustomInteger2);
         }
      }

      /// <summary>
      /// Each PossibleValues property returns one of the shared static collections, and the first
      /// read triggers that collection's load.
      /// </summary>
      public static Codelists.CodelistItemCollection Codelist1PossibleValues
      {
         get
         {
            return Codelist1Collection.Value;
         }
      }

      public static Codelists.CodelistItemCollection Codelist2PossibleValues
      {
         get
         {
            return Codelist2Collection.Value;
         }
      }

      public static Codelists.CodelistItemCollection Codelist3PossibleValues
      {
         get
         {
            return Codelist3Collection.Value;
         }
      }

      public static Codelists.CodelistItemCollection Codelist4PossibleValues
      {
         get
         {
            return Codelist4Collection.Value;
         }
      }

      public static Codelists.CodelistItemCollection Codelist5PossibleValues
      {
         get
         {
            return Codelist5Collection.Value;
         }
      }

      public static Codelists.CodelistItemCollection Codelist6PossibleValues
      {
         get
         {
            return Codelist6Collection.Value;
         }
      }

      private void FillFieldsFromDataReader(Infrastructure.Database.DbWrappers.DbDataReaderRow readerRow)
      {
         // The product keeps coming from the definition whenever one exists; only otherwise is it
         // built from the row's ProductId.
         if (BookingSheetDefinitionProduct == null)
         {
            var productId = readerRow.GetIntValue("ProductId");

            _product = new System.Lazy<Products.Product>(() => productId.HasValue ? new Products.Product(productId.Value) : null);
         }

         // The names and the unit are overwritten from the row unconditionally, so row values
         // replace the names taken from the definition.
         ProductName = readerRow.GetStringValue("ProductName", true);
         ProductLongName = readerRow.GetStringValue("ProductLongName", true);
         UnitName = readerRow.GetStringValue("UnitName", true);
         BasePrice = readerRow.GetDecimalValue("BasePrice");
         // The row's SuggestedTotal column feeds SuggestedValue, and its FinalTotal column feeds
         // ConfirmedValue.
         SuggestedValue = readerRow.GetDecimalValue("SuggestedTotal");
         ConfirmedValue = readerRow.GetDecimalValue("FinalTotal");
      }

      /// <summary>
      /// Compares on the same three ids that make up Identifier and ignores names and totals. A
      /// null argument, or any payment item that is not a BookingSheetOrderProduct, compares
      /// unequal.
      /// </summary>
      public bool Equals(Payments.IPaymentItem paymentItem)
      {
         bool equals = false;

         BookingSheetOrderProduct bookingSheetOrderProduct = paymentItem as BookingSheetOrderProduct;

         if (bookingSheetOrderProduct != null)
         {
            equals = bookingSheetOrderProduct.BookingSheetOrder.BookingSheetOrderInternalId == this.BookingSheetOrder.BookingSheetOrderInternalId
                  && bookingSheetOrderProduct.BookingSheetProductGroupInternalId == this.BookingSheetProductGroupInternalId
                  && bookingSheetOrderProduct.ProductInternalId == this.ProductInternalId;
         }

         return equals;
      }
   }
}

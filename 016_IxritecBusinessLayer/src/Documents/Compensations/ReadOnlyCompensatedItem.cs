/*
 * Loads one compensated row of a final compensation as a read-only payment item. The constructor
 * runs one query keyed by the compensation's internal id and the row id. It copies the scalar
 * columns into properties. Each related object (product, package unit, row type, codelist items,
 * budget, commitment, batches) is wrapped in a Lazy, so it is built only when first read. Equality
 * and Identifier both depend on the pair of compensation id and row id, so two instances loaded
 * for the same pair are treated as the same item.
 */
using System;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
  public class ReadOnlyCompensatedItem : IPaymentItem
  {
    #region Constants

    private const string CompensatedRowStatement = @"
         select OrderRow.ORDR_ID as CompensatedItemInternalId,
                Product.PRD_ID as ProductId,
                OrderRow.ORDR_Qty as Quantity,
                OrderRow.ORDR_ProductName as ProductName,
                OrderRow.ORDR_ProductLongName as ProductLongName,
                OrderRow.ORDR_Unit as ProductUnit,
                OrderRow.ORDR_UnitPrice as ProductUnitPrice,
                OrderRow.ORDR_TaxS as VATValue,
                OrderRow.ORDR_TaxS2 as VAT2Value,
                OrderRow.ORDR_TaxS3 as VAT3Value,
                OrderRow.ORDR_TaxP as VATRate,
                OrderRow.ORDR_TaxP2 as VAT2Rate,
                OrderRow.ORDR_TaxP3 as VAT3Rate,
                OrderRow.ORDR_Total as ValueWithoutVAT,
                OrderRow.ORDR_Type as RowType,
                Budget.BUD_ID as BudgetInternalId,
                BudgetTerritoryAssignment.TER_ID as TerritoryInternalId,
                OrderRow.ORDR_CL1 as Codelist1,
                OrderRow.ORDR_CL2 as Codelist2,
                OrderRow.ORDR_CL3 as Codelist3,
                OrderRow.ORDR_CL4 as Codelist4,
                OrderRow.ORDR_CL5 as Codelist5,
                OrderRow.ORDR_CL6 as Codelist6,
                OrderRow.ORDR_TReserved as TextField,
                OrderRow.ORDR_LReserved as IntegerField,
                OrderRow.ORDR_NReserved as DecimalField,
                OrderRow.ORDR_Note as Note,
                OrderRow.ORDR_Photo_StorageFileName as Photo,
                (case 
                  when (PaymentItemORD.PMT_ID is not null) then Payment.PMT_DateCreated 
                  when (BudgetSpending.Compensation_ORDR_ID is not null) then (select Order_tabLog_C.ORDL_Date
                                                                                 from Order_tabLog as Order_tabLog_C
                                                                                where Order_tabLog_C.ORD_TID = OrderRow.ORD_TID
                                                                                  and Order_tabLog_C.ORDL_Status = @statusCreated
                                                                                order by Order_tabLog_C.ORDL_Date desc)
                  else null
                end) as PaidDate,
                Commitment.COM_ID as CommitmentId
          from OrderRow              
            left outer join Product
              on Product.PRD_ID = OrderRow.PRD_ID
            left outer join PaymentItemORD
              on PaymentItemORD.ORD_TID = OrderRow.ORD_TID
             and PaymentItemORD.ORDR_ID = OrderRow.ORDR_ID
            left outer join Payment
              on Payment.PMT_ID = PaymentItemORD.PMT_ID
            left outer join BudgetSpending
              on BudgetSpending.Compensation_ORD_TID = OrderRow.ORD_TID
             and BudgetSpending.Compensation_ORDR_ID = OrderRow.ORDR_ID
            left outer join Commitment
              on Commitment.Compensation_ORD_TID = OrderRow.ORD_TID
             and Commitment.Compensation_ORDR_ID = OrderRow.ORDR_ID
            left outer join Budget
              on Budget.BUD_ID = OrderRow.BudgetTerritory_BUD_ID
            left outer join BudgetTerritoryAssignment
              on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
             and BudgetTerritoryAssignment.TER_ID = OrderRow.BudgetTerritory_TER_ID
          where OrderRow.ORD_TID = @ordTid
            and OrderRow.ORDR_ID = @ordrId";
    #endregion

    #region Constructor

    /// <summary>
    /// Reads the database from the ambient DatabaseContext.Current, so a context must be active
    /// when an item is constructed. It throws RecordNotFoundException when no OrderRow matches the
    /// compensation id and row id.
    /// </summary>
    internal ReadOnlyCompensatedItem(FinalCompensation finalCompensation, int compensatedItemInternalId)
    {
      var database = DatabaseContext.Current.Database;
      _finalCompensation = finalCompensation;

      // The statusCreated parameter carries the database form of CompensationStatus.Created. Only
      // the PaidDate subquery uses it.
      var statusConverter = new CompensationStatusToDbValueConverter();
      using (DbDataReaderRow dataReaderRow = database.ExecuteQueryTopOne(CompensatedRowStatement, true, new DbStringParameter("statusCreated", statusConverter.Convert(CompensationStatus.Created), true), new DbIntParameter("ordTid", finalCompensation.CompensationInternalId), new DbIntParameter("ordrId", compensatedItemInternalId)))
      {
        if (dataReaderRow == null) throw new RecordNotFoundException();
        // Every lazy field except the batches is assigned here, so this must finish before any
        // property that reads a Lazy is used.
        FillFieldsFromDataReader(dataReaderRow);

        // Captures the constructor arguments rather than values from the reader, so the batch
        // collection can be built after the reader row is disposed.
        _readOnlyCompensationItemBatchCollection = new Lazy<ReadOnlyCompensationItemBatchCollection>(() => new ReadOnlyCompensationItemBatchCollection(finalCompensation.CompensationInternalId, compensatedItemInternalId));
      }
    }

    #endregion

    #region Properties

    public int CompensatedItemInternalId { get; private set; }

    public decimal Quantity { get; private set; }

    /// <summary>
    /// Read from ORDR_UnitPrice. It becomes 0 when the column is null.
    /// </summary>
    public decimal BasePrice { get; private set; }

    /// <summary>
    /// Reading Unit also forces the Product to load, because the package is looked up on the
    /// product by the unit text.
    /// </summary>
    public ProductPackage Unit
    {
      get { return _productPackageUnit.Value; }
    }

    public CodelistItem Reason
    {
      get { return _rowType.Value; }
    }

    public Product Product
    {
      get { return _product.Value; }
    }

    public string ProductName { get; private set; }

    public string ProductLongName { get; private set; }

    /// <summary>
    /// Reads the same ORDR_Unit column that is later used as the package id for Unit.
    /// </summary>
    public string UnitName { get; private set; }

    public decimal? VATRate { get; private set; }

    public decimal? VAT { get; private set; }

    public decimal? VAT2Rate { get; private set; }

    public decimal? VAT2 { get; private set; }

    public decimal? VAT3Rate { get; private set; }

    public decimal? VAT3 { get; private set; }

    /// <summary>
    /// Becomes 0 when ORDR_Total is null. VAT values stay null in that case instead.
    /// </summary>
    public decimal ValueWithoutVAT { get; private set; }

    /// <summary>
    /// Returns a Budget when both the budget id and the territory id were found. It returns a plain
    /// BudgetData when only the budget id exists, and null when there is no budget id.
    /// </summary>
    public BudgetData Budget
    {
      get { return _budgetData.Value; }
    }

    public ReadOnlyCompensationItemBatchCollection Batches
    {
      get { return _readOnlyCompensationItemBatchCollection.Value; }
    }

    public string PhotoName { get; private set; }

    public CodelistItem Codelist1Value
    {
      get { return _codelist1Value.Value; }
    }

    public CodelistItem Codelist2Value
    {
      get { return _codelist2Value.Value; }
    }

    public CodelistItem Codelist3Value
    {
      get { return _codelist3Value.Value; }
    }

    public CodelistItem Codelist4Value
    {
      get { return _codelist4Value.Value; }
    }

    public CodelistItem Codelist5Value
    {
      get { return _codelist5Value.Value; }
    }

    public CodelistItem Codelist6Value
    {
      get { return _codelist6Value.Value; }
    }

    /// <summary>
    /// These labels are static: they are the same for every item and are fetched from
    /// CustomLabelLoader on each read.
    /// </summary>
    public static string Codelist1Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist1); }
    }

    public static string Codelist2Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist2); }
    }

    public static string Codelist3Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist3); }
    }

    public static string Codelist4Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist4); }
    }

    public static string Codelist5Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist5); }
    }

    public static string Codelist6Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist6); }
    }

    public string TextField { get; private set; }

    public int? IntegerField { get; private set; }

    public decimal? DecimalField { get; private set; }

    public static string TextFieldLabel
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomText); }
    }

    public static string IntegerFieldLabel
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomInteger); }
    }

    public static string DecimalFieldLabel
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomDecimal); }
    }

    public string Note { get; private set; }

    /// <summary>
    /// Null when the row is neither linked to a payment nor referenced by budget spending.
    /// </summary>
    public DateTime? PaidDate { get; private set; }
    #endregion

    #region IPaymentItem implementation

    /// <summary>
    /// Gets the type of payment item.
    /// </summary>
    public PaymentItemType Type
    {
      get { return PaymentItemType.Compensation; }
    }
    #endregion

    #region Methods

    #region ObjectBase implementation

    /// <summary>
    /// Returns true only when the other item is also a ReadOnlyCompensatedItem with the same
    /// compensation id and row id. A null argument or any other IPaymentItem type gives false.
    /// </summary>
    public bool Equals(IPaymentItem paymentItem)
    {
      bool equals = false;
      var otherCompensatedItem = paymentItem as ReadOnlyCompensatedItem;

      if (otherCompensatedItem != null)
      {
        equals = (otherCompensatedItem.FinalCompensation.CompensationInternalId == this.FinalCompensation.CompensationInternalId
          && otherCompensatedItem.CompensatedItemInternalId == this.CompensatedItemInternalId);
      }

      return equals;
    }
    #endregion

    #endregion

    #region Internal properties

    /// <summary>
    /// Unlike Budget, this returns null unless both ids are present. It uses its own Lazy, so it
    /// can build a separate Budget instance from the one behind Budget.
    /// </summary>
    internal Budget BudgetTerritoryAssignment
    {
      get { return _budget.Value; }
    }

    internal ReadOnlyCompensationCommitment ReadOnlyCompensationCommitment
    {
      get { return _readOnlyCompensationCommitment.Value; }
    }

    internal decimal Value
    {
      // Null VAT parts count as zero. For example, ValueWithoutVAT 100, VAT 21, VAT2 null and VAT3
      // null give 121.
      get { return ValueWithoutVAT + VAT.GetValueOrDefault(0m) + VAT2.GetValueOrDefault(0m) + VAT3.GetValueOrDefault(0m); }
    }

    internal FinalCompensation FinalCompensation
    {
      get { return _finalCompensation; }
    }

    internal string Identifier
    {
      // Joins the two ids with an underscore. For example, compensation 15 and row 3 give "15_3".
      get { return _finalCompensation.CompensationInternalId.ToString() + "_" + CompensatedItemInternalId.ToString(); }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Nullable columns keep null. Non-nullable int and decimal properties fall back to 0 when the
    /// column is null. Each Lazy captures a local copy of its id, so it never touches the reader
    /// after the constructor's using block ends.
    /// </summary>
    private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
    {
      CompensatedItemInternalId = dataReaderRow.GetIntValue("CompensatedItemInternalId").GetValueOrDefault();
      Quantity = dataReaderRow.GetDecimalValue("Quantity").GetValueOrDefault();
      BasePrice = dataReaderRow.GetDecimalValue("ProductUnitPrice").GetValueOrDefault();
      VAT = dataReaderRow.GetDecimalValue("VATValue");
      VAT2 = dataReaderRow.GetDecimalValue("VAT2Value");
      VAT3 = dataReaderRow.GetDecimalValue("VAT3Value");
      VATRate = dataReaderRow.GetDecimalValue("VATRate");
      VAT2Rate = dataReaderRow.GetDecimalValue("VAT2Rate");
      VAT3Rate = dataReaderRow.GetDecimalValue("VAT3Rate");
      ValueWithoutVAT = dataReaderRow.GetDecimalValue("ValueWithoutVAT").GetValueOrDefault();

      TextField = dataReaderRow.GetStringValue("TextField", true);
      IntegerField = dataReaderRow.GetIntValue("IntegerField");
      DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
      Note = dataReaderRow.GetStringValue("Note", true);

      PhotoName = dataReaderRow.GetStringValue("Photo", true);

      ProductName = dataReaderRow.GetStringValue("ProductName", true);
      ProductLongName = dataReaderRow.GetStringValue("ProductLongName", true);
      UnitName = dataReaderRow.GetStringValue("ProductUnit", true);

      int? codelist1 = dataReaderRow.GetIntValue("Codelist1");
      int? codelist2 = dataReaderRow.GetIntValue("Codelist2");
      int? codelist3 = dataReaderRow.GetIntValue("Codelist3");
      int? codelist4 = dataReaderRow.GetIntValue("Codelist4");
      int? codelist5 = dataReaderRow.GetIntValue("Codelist5");
      int? codelist6 = dataReaderRow.GetIntValue("Codelist6");

      // A null codelist column yields a null item without calling CodelistItemCollection.
      // Otherwise the item is looked up in the matching compensation-item codelist.
      _codelist1Value = new Lazy<CodelistItem>(() => codelist1 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist1, codelist1.Value));
      _codelist2Value = new Lazy<CodelistItem>(() => codelist2 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist2, codelist2.Value));
      _codelist3Value = new Lazy<CodelistItem>(() => codelist3 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist3, codelist3.Value));
      _codelist4Value = new Lazy<CodelistItem>(() => codelist4 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist4, codelist4.Value));
      _codelist5Value = new Lazy<CodelistItem>(() => codelist5 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist5, codelist5.Value));
      _codelist6Value = new Lazy<CodelistItem>(() => codelist6 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist6, codelist6.Value));

      string productUnitId = dataReaderRow.GetStringValue("ProductUnit", true);
      // The lambda refers to _product, which is assigned a few lines below. This only works
      // because the lambda runs on first access, after this method has finished.
      _productPackageUnit = new Lazy<ProductPackage>(() =>
      {
        if (_product.Value == null || productUnitId == null) return null;
        return _product.Value.GetPackage(productUnitId);
      });

      int? productId = dataReaderRow.GetIntValue("ProductId");
      // Builds a Product by id on first access, and returns null when the row has no product.
      _product = new Lazy<Product>(() =>
      {
        if (productId == null) return null;
        return new Product(productId.Value);
      });

      int? rowType = dataReaderRow.GetIntValue("RowType");
      _rowType = new Lazy<CodelistItem>(() =>
      {
        if (rowType == null) return null;
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensatedRowType, rowType.Value);
      });

      int? budgetId = dataReaderRow.GetIntValue("BudgetInternalId");
      int? territoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId");
      // A Budget is returned through the BudgetData-typed Lazy, which requires Budget to derive
      // from BudgetData.
      _budgetData = new Lazy<BudgetData>(() =>
      {
        if (budgetId != null && territoryInternalId != null)
          return new Budget(budgetId.Value, territoryInternalId.Value);

        return budgetId == null
          ? null
          : new BudgetData(budgetId.Value);
      });

      _budget = new Lazy<Budget>(() => budgetId == null || territoryInternalId == null ? null : new Budget(budgetId.Value, territoryInternalId.Value));

      PaidDate = dataReaderRow.GetDateTimeValue("PaidDate");

      int? commitmentInternalId = dataReaderRow.GetIntValue("CommitmentId");
      // Null when no Commitment row references this compensated row.
      _readOnlyCompensationCommitment = new Lazy<ReadOnlyCompensationCommitment>(() => commitmentInternalId == null ? null : new ReadOnlyCompensationCommitment(commitmentInternalId.Value));
    }
    #endregion

    #region Fields

    /// <summary>
    /// The owning compensation. Equality and Identifier use its internal id.
    /// </summary>
    private readonly FinalCompensation _finalCompensation;
    private readonly Lazy<ReadOnlyCompensationItemBatchCollection> _readOnlyCompensationItemBatchCollection;
    #endregion

    #region Lazy loads

    /// <summary>
    /// These are not readonly because FillFieldsFromDataReader, not the constructor body, assigns
    /// them.
    /// </summary>
    private Lazy<Product> _product;
    private Lazy<CodelistItem> _rowType;
    private Lazy<ProductPackage> _productPackageUnit;
    private Lazy<Budget> _budget;
    private Lazy<BudgetData> _budgetData;
    private Lazy<ReadOnlyCompensationCommitment> _readOnlyCompensationCommitment;
    private Lazy<CodelistItem> _codelist1Value;
    private Lazy<CodelistItem> _codelist2Value;
    private Lazy<CodelistItem> _codelist3Value;
    private Lazy<CodelistItem> _codelist4Value;
    private Lazy<CodelistItem> _codelist5Value;
    private Lazy<CodelistItem> _codelist6Value;
    #endregion
  }
}

/*
 * Models order-side data around an order draft. It holds item validation results, converters
 * between status enums and database codes, and a recipient collection for order mail
 * notifications. It also holds an order product with a cached par level, per-status row
 * quantities, and per-user search field settings. Validation results gather in
 * OrderItemValidation, which fails only when an Error-type result was added. The recipient
 * collection must be loaded before it is edited. While a draft is open for edit, each add or
 * remove is also written to the temporary repository. Database reads go through
 * DatabaseContext.Current, and lookups of packages and reasons are deferred with Lazy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Products.Quota;
using Ixritec.BusinessLayer.Users;
using Newtonsoft.Json.Linq;

namespace Ixritec.BusinessLayer.Documents.Orders
{
   /// <summary>
   /// Warning result for the OrderMoreToNextPackaging failure that carries two counts and two
   /// package units exactly as its creator passes them. Equals compares both counts and the units
   /// by Name only, so results built from different ProductPackage instances with the same names
   /// are equal. An argument of any other type gives false, and a null unit on either side throws
   /// when the names are read.
   /// </summary>
   public class OrderItemNextPackagingNotificationPercentageValidationResult : OrderItemValidationResult
   {
      internal OrderItemNextPackagingNotificationPercentageValidationResult(int missingCount,
                                                                             ProductPackage currentUnit,
                                                                             int targetCount,
                                                                             ProductPackage targetUnit)
         : base(ValidationResultType.Warning, OrderItemValidationFailure.OrderMoreToNextPackaging)
      {
         MissingCount = missingCount;
         CurrentUnit = currentUnit;
         TargetCount = targetCount;
         TargetUnit = targetUnit;
      }

      public int MissingCount { get; }

      public ProductPackage CurrentUnit { get; }

      public int TargetCount { get; }

      public ProductPackage TargetUnit { get; }

      public override bool Equals(object obj)
      {
         var result = false;

         var other = obj as OrderItemNextPackagingNotificationPercentageValidationResult;

         if (other != null)
         {
            result = MissingCount == other.MissingCount &&
                     TargetCount == other.TargetCount &&
                     CurrentUnit.Name == other.CurrentUnit.Name &&
                     TargetUnit.Name == other.TargetUnit.Name;
         }

         return result;
      }
   }

   /// <summary>
   /// Failure result for CantAddProductsInNotDefaultUom that keeps the default unit name given by
   /// its creator; the caller chooses whether it is a warning or an error.
   /// </summary>
   public class OrderItemOnlyDefaultUomValidationResult : OrderItemValidationResult
   {
      internal OrderItemOnlyDefaultUomValidationResult(ValidationResultType type, string defaultUom)
         : base(type, OrderItemValidationFailure.CantAddProductsInNotDefaultUom)
      {
         DefaultUom = defaultUom;
      }

      public string DefaultUom { get; }
   }

   /// <summary>
   /// Failure result for ProductQuotaWasExceeded that keeps the quota concerned and the exceeded
   /// quantity.
   /// </summary>
   public class OrderItemProductQuotaValidationResult : OrderItemValidationResult
   {
      internal OrderItemProductQuotaValidationResult(ValidationResultType type,
                                                      ProductQuota productQuota,
                                                      decimal exceededQty)
         : base(type, OrderItemValidationFailure.ProductQuotaWasExceeded)
      {
         ProductQuota = productQuota;
         ExceededQty = exceededQty;
      }

      public ProductQuota ProductQuota { get; }

      public decimal ExceededQty { get; }

      /// <summary>
      /// Reports true where the base result reports false.
      /// </summary>
      public override bool IsValidatedPerProduct => true;
   }

   /// <summary>
   /// Maps each OrderItemQtyStatus to a fixed integer code, 1 to 9, and back.
   /// </summary>
   internal class OrderItemQtyStatusToDbValueConverter
   {
      /// <summary>
      /// A status missing from the table throws KeyNotFoundException from the dictionary indexer.
      /// </summary>
      internal int Convert(OrderItemQtyStatus status)
      {
         return Items[status];
      }

      internal OrderItemQtyStatus Convert(int status)
      {
         // The reverse lookup throws InvalidOperationException for a code with no mapped status,
         // for example 0 or 10.
         return Items.First(x => status == x.Value).Key;
      }

      /// <summary>
      /// Codes are distinct, so the reverse lookup by value finds at most one key; for example
      /// Ordered maps to 3 and 3 maps back to Ordered.
      /// </summary>
      private static readonly Dictionary<OrderItemQtyStatus, int> Items =
         new Dictionary<OrderItemQtyStatus, int>
            {
               {
                  OrderItemQtyStatus.Confirmed, 1
               },
               {
                  OrderItemQtyStatus.Delivered, 2
               },
               {
                  OrderItemQtyStatus.Ordered, 3
               },
               {
                  OrderItemQtyStatus.Shipped, 4
               },
               {
                  OrderItemQtyStatus.Rejected, 5
               },
               {
                  OrderItemQtyStatus.D, 6
               },
               {
                  OrderItemQtyStatus.N, 7
               },
               {
                  OrderItemQtyStatus.R, 8
               },
               {
                  OrderItemQtyStatus.M, 9
               }
            };
   }

   /// <summary>
   /// Failure result for QuantityReturnableDoesNotMeetRequirements that carries the quantity and
   /// the atomic package unit given by its creator.
   /// </summary>
   public class OrderItemQuantityReturnableValidationResult : OrderItemValidationResult
   {
      internal OrderItemQuantityReturnableValidationResult(ValidationResultType type,
                                                            decimal quantity,
                                                            ProductPackage atomicUnit)
         : base(type, OrderItemValidationFailure.QuantityReturnableDoesNotMeetRequirements)
      {
         Type = type;
         Quantity = quantity;
         AtomicUnit = atomicUnit;
      }

      public decimal Quantity { get; }

      public ProductPackage AtomicUnit { get; }
   }

   /// <summary>
   /// Base for order item kinds; each subclass reports its kind and whether the item can be edited.
   /// </summary>
   public abstract class OrderItemType
   {
      public abstract OrderItemTypeType Type { get; }

      public abstract bool IsReadOnly { get; }
   }

   /// <summary>
   /// Gathers the failed validations for one order item. Callers add results one by one and then
   /// read Result and FailedValidations.
   /// </summary>
   public class OrderItemValidation
   {
      private readonly List<OrderItemValidationResult> _failedValidations;

      internal OrderItemValidation()
      {
         _failedValidations = new List<OrderItemValidationResult>();
      }

      /// <summary>
      /// Warnings do not fail validation. An empty list or one with only Warning results gives
      /// true, and a single Error result gives false.
      /// </summary>
      public bool Result => FailedValidations.All(x => x.Type != ValidationResultType.Error);

      public IEnumerable<OrderItemValidationResult> FailedValidations => _failedValidations;

      internal bool ContainsProductValidation { get; set; }

      internal void AddFailedValidation(OrderItemValidationResult validationResult)
      {
         _failedValidations.Add(validationResult);
      }
   }

   /// <summary>
   /// Base result type. The four-argument constructor chains to the two-argument one and then sets
   /// the custom id and text, which otherwise stay null.
   /// </summary>
   public class OrderItemValidationResult
   {
      internal OrderItemValidationResult(ValidationResultType type, OrderItemValidationFailure identification)
      {
         Type = type;
         Identification = identification;
      }

      internal OrderItemValidationResult(ValidationResultType type,
                                          OrderItemValidationFailure identification,
                                          string customValidationId,
                                          string customValidationText) : this(type, identification)
      {
         CustomValidationText = customValidationText;
         CustomValidationId = customValidationId;
      }

      public ValidationResultType Type { get; internal set; }

      public OrderItemValidationFailure Identification { get; internal set; }

      public string CustomValidationId { get; internal set; }

      public string CustomValidationText { get; internal set; }

      /// <summary>
      /// Overridden to true by the product quota result.
      /// </summary>
      public virtual bool IsValidatedPerProduct => false;
   }

   /// <summary>
   /// One e-mail recipient of an order notification; IsReadOnly decides whether the collection
   /// allows its removal.
   /// </summary>
   public class OrderMailNotificationRecipient
   {
      /// <summary>
      /// Reads a row from either load statement of the collection. A null JoinedMail marks the
      /// recipient read-only. With the permanent statement, that happens when the address has no
      /// matching EditableOrderMailNotificationRecipients row for the order.
      /// </summary>
      internal OrderMailNotificationRecipient(DbDataReaderData dbDataReaderData)
      {
         Name = dbDataReaderData.GetStringValue("Name", true);
         Email = dbDataReaderData.GetStringValue("Email", true);
         IsReadOnly = dbDataReaderData.GetStringValue("JoinedMail", true) == null;
      }

      /// <summary>
      /// Added by address alone, so Name stays null and the recipient can be removed.
      /// </summary>
      internal OrderMailNotificationRecipient(string email)
      {
         Email = email;
         IsReadOnly = false;
      }

      /// <summary>
      /// Joins the non-empty name parts with ", ". For example, "A", null, "B" and "" give "A, B",
      /// and four empty parts give an empty Name.
      /// </summary>
      internal OrderMailNotificationRecipient(Contact contact)
      {
         var names = new[] { contact.Name, contact.Name2, contact.Name3, contact.Name4 };
         Name = string.Join(", ", names.Where(x => !string.IsNullOrEmpty(x)));
         Email = contact.Email;
         IsReadOnly = false;
      }

      public string Name { get; private set; }

      public string Email { get; private set; }

      public bool IsReadOnly { get; private set; }
   }

   /// <summary>
   /// Recipients of one order's mail notifications, held in memory after LoadItems. The add methods
   /// throw until LoadItems has run, and enumerating before then yields nothing.
   /// </summary>
   public class OrderMailNotificationRecipientCollection : IEnumerable<OrderMailNotificationRecipient>
   {
      #region Constants

      /// <summary>
      /// Reads the saved recipients of a permanent order. The left join leaves JoinedMail null when
      /// the address is not listed as editable for that order.
      /// </summary>
      private const string LoadItemsStatement = @"
         SELECT OR_Mail as Email,
                OR_RecipientName as Name,
                EOMNR_Email as JoinedMail
         FROM OrderRecipient
         LEFT OUTER JOIN EditableOrderMailNotificationRecipients
              ON     EditableOrderMailNotificationRecipients.EOMNR_Email = OR_Mail
                 AND EditableOrderMailNotificationRecipients.ORD_TID = @orderInternalId
         WHERE OrderRecipient.ORD_TID = @orderInternalId";

      /// <summary>
      /// Reads the recipients of a temporary draft. If the address also exists in OrderRecipient,
      /// JoinedMail comes from the editable table and may be null. Otherwise it is the temporary
      /// address itself, so recipients added only in the temporary table are editable.
      /// </summary>
      private const string TemporaryLoadItemsStatement = @"
         select TemporaryOrderMailNotificationRecipient.Email as Email,
                TemporaryOrderMailNotificationRecipient.Name as Name,
                (case when (OrderRecipient.OR_Mail is not null)
                   then EditableOrderMailNotificationRecipients.EOMNR_Email
                   else TemporaryOrderMailNotificationRecipient.Email
                 end) as JoinedMail
           from TemporaryOrderMailNotificationRecipient
             left outer join EditableOrderMailNotificationRecipients
                on EditableOrderMailNotificationRecipients.EOMNR_Email = TemporaryOrderMailNotificationRecipient.Email
               and EditableOrderMailNotificationRecipients.ORD_TID = TemporaryOrderMailNotificationRecipient.OrderInternalId
             left outer join OrderRecipient
                on OrderRecipient.ORD_TID = TemporaryOrderMailNotificationRecipient.OrderInternalId
               and OrderRecipient.OR_Mail = TemporaryOrderMailNotificationRecipient.Email
         WHERE TemporaryOrderMailNotificationRecipient.OrderInternalId = @orderInternalId";

      #endregion

      private readonly Order _order;
      /// <summary>
      /// Null until LoadItems runs; each later LoadItems replaces it with a fresh list.
      /// </summary>
      private List<OrderMailNotificationRecipient> _recipients;

      #region Constructors and Destructor

      internal OrderMailNotificationRecipientCollection(Order order)
      {
         _order = order;
      }

      #endregion

      #region Interface

      public bool IsLoaded { get; private set; }

      /// <summary>
      /// Requires LoadItems first, and index must fall within the loaded list.
      /// </summary>
      public OrderMailNotificationRecipient GetOrderMailNotificationRecipientAtIndex(int index)
      {
         return _recipients[index];
      }

      /// <summary>
      /// Adds to the in-memory list without checking for a duplicate address. For a draft with
      /// OpenEdit set, it also inserts the recipient into the temporary repository under the
      /// draft's temporary id, so a later temporary load sees it.
      /// </summary>
      public OrderMailNotificationRecipient AddOrderMailNotificationRecipient(Contact contact)
      {
         if (!IsLoaded)
         {
            throw new InvalidOperationException();
         }

         var orderRecipient = new OrderMailNotificationRecipient(contact);

         _recipients.Add(orderRecipient);

         if ((_order is OrderDraft) && ((OrderDraft)_order).OpenEdit)
         {
            _order.OrderTemporaryRepository.Value.InsertOrderMailNotificationRecipient(_order.TemporaryOrderInternalId, orderRecipient.Email, orderRecipient.Name);
         }

         return orderRecipient;
      }

      /// <summary>
      /// Same flow as the contact overload, but the recipient's Name, which is null here, is what
      /// gets written to the temporary repository.
      /// </summary>
      public OrderMailNotificationRecipient AddOrderMailNotificationRecipient(string email)
      {
         if (!IsLoaded)
         {
            throw new InvalidOperationException();
         }

         var orderRecipient = new OrderMailNotificationRecipient(email);

         _recipients.Add(orderRecipient);

         if ((_order is OrderDraft) && ((OrderDraft)_order).OpenEdit)
         {
            _order.OrderTemporaryRepository.Value.InsertOrderMailNotificationRecipient(_order.TemporaryOrderInternalId, orderRecipient.Email, orderRecipient.Name);
         }

         return orderRecipient;
      }

      /// <summary>
      /// Read-only recipients are refused. The in-memory entry is found by Email rather than by
      /// reference, so an equal-address object from elsewhere removes the first match. If no entry
      /// matches, Remove gets null and the list is unchanged. For an open-edit draft, the temporary
      /// repository entry is removed by address as well.
      /// </summary>
      public void RemoveOrderMailNotificationRecipient(OrderMailNotificationRecipient recipient)
      {
         if (recipient.IsReadOnly)
         {
            throw new InvalidOperationException();
         }

         _recipients.Remove(_recipients.FirstOrDefault(x => x.Email == recipient.Email));

         if ((_order is OrderDraft) && ((OrderDraft)_order).OpenEdit)
         {
            _order.OrderTemporaryRepository.Value.RemoveOrderMailNotificationRecipient(_order.TemporaryOrderInternalId, recipient.Email);
         }
      }

      #endregion

      #region IEnumerable<OrderMailNotificationRecipient> Implementation

      /// <summary>
      /// Drafts created from a temporary record read the temporary table by their string temporary
      /// id. All other orders read the permanent table by integer id. Calling this again discards
      /// the in-memory list, including additions made since the last load.
      /// </summary>
      public void LoadItems()
      {
         _recipients = new List<OrderMailNotificationRecipient>();

         if ((_order is OrderDraft) && ((OrderDraft)_order).IsCreatedFromTemporary)
         {
            using (var dbDataReader = DatabaseContext.Current.Database.ExecuteQuery(TemporaryLoadItemsStatement, true,
                                                                                     new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true)))
            {
               foreach (var dbDataReaderData in dbDataReader)
               {
                  _recipients.Add(new OrderMailNotificationRecipient(dbDataReaderData));
               }
            }
         }
         else
         {
            using (var dbDataReader = DatabaseContext.Current.Database.ExecuteQuery(LoadItemsStatement, true,
                                                                                     new DbIntParameter("orderInternalId", _order.OrderInternalId)))
            {
               foreach (var dbDataReaderData in dbDataReader)
               {
                  _recipients.Add(new OrderMailNotificationRecipient(dbDataReaderData));
               }
            }
         }

         IsLoaded = true;
      }

      public IEnumerator<OrderMailNotificationRecipient> GetEnumerator()
      {
         // Falls back to an empty sequence so enumeration before LoadItems yields nothing instead
         // of throwing.
         return (_recipients ?? Enumerable.Empty<OrderMailNotificationRecipient>()).GetEnumerator();
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      #endregion
   }

   /// <summary>
   /// Names of the order header fields that can be initialized; each value equals its constant name
   /// except the three reserved fields, whose strings begin with "Reserved".
   /// </summary>
   internal class OrderOtherHeaderFieldsInitializationType
   {
      internal const string Codelist1 = "Codelist1";
      internal const string Codelist2 = "Codelist2";
      internal const string Codelist3 = "Codelist3";
      internal const string Codelist4 = "Codelist4";
      internal const string Codelist5 = "Codelist5";
      internal const string Codelist6 = "Codelist6";
      internal const string TextReserved = "ReservedText";
      internal const string IntegerReserved = "ReservedInteger";
      internal const string DecimalReserved = "ReservedDecimal";
      internal const string Note = "Note";
      internal const string DeliveryRemark = "DeliveryRemark";
   }

   /// <summary>
   /// One settable value per name in OrderOtherHeaderFieldsInitializationType; the nullable types
   /// let a field be left unset.
   /// </summary>
   internal class OrderOtherHeaderFieldsInitializationValues
   {
      internal CodelistItem Codelist1 { get; set; }

      internal CodelistItem Codelist2 { get; set; }

      internal CodelistItem Codelist3 { get; set; }

      internal CodelistItem Codelist4 { get; set; }

      internal CodelistItem Codelist5 { get; set; }

      internal CodelistItem Codelist6 { get; set; }

      internal int? IntegerReserved { get; set; }

      internal string TextReserved { get; set; }

      internal decimal? DecimalReserved { get; set; }

      internal string Note { get; set; }

      internal string DeliveryRemark { get; set; }
   }

   /// <summary>
   /// Product seen within an order draft, adding the draft customer's par level, a lazily built
   /// inventory and the product quotas for this product and draft.
   /// </summary>
   public class OrderProduct : Product
   {
      #region Constructors and Destructor

      internal OrderProduct(int productId, OrderDraft orderDraft)
         : base(productId)
      {
         OrderDraft = orderDraft;

         // The inventory object is created only on the first read of Inventory.
         _customerOrderProductInventory = new Lazy<CustomerOrderProductInventory>(() => new CustomerOrderProductInventory(this));

         ProductQuotas = new ProductQuotaCollection(ProductInternalId, orderDraft);
      }

      internal OrderDraft OrderDraft { get; set; }

      #endregion

      #region Interface

      /// <summary>
      /// The first call runs one query for the draft customer and this product. It then caches the
      /// result in a Lazy, because the null check is on the Lazy and not the value. A missing
      /// CustomerPARLevel row therefore gives null on every call without querying again.
      /// </summary>
      public decimal? GetInventoryParLevel()
      {
         if (_inventoryParLevel == null)
         {
            var inventoryParLevel =
               DatabaseContext.Current.Database.ExecuteScalar<decimal?>(GetInventoryParLevelStatement, true,
                                                                          new DbIntParameter("customerInternalId", OrderDraft.Customer.CustomerInternalId),
                                                                          new DbIntParameter("productInternalId", ProductInternalId));

            _inventoryParLevel = new Lazy<decimal?>(() => inventoryParLevel);
         }

         return _inventoryParLevel.Value;
      }

      public ProductQuotaCollection ProductQuotas { get; }

      public CustomerOrderProductInventory Inventory => _customerOrderProductInventory.Value;

      #endregion

      #region Member Variables

      private readonly Lazy<CustomerOrderProductInventory> _customerOrderProductInventory;
      private const string GetInventoryParLevelStatement = @"
         select CPL_Quantity
           from CustomerPARLevel
          where CUS_ID = @customerInternalId
            and PRD_ID = @productInternalId";
      private Lazy<decimal?> _inventoryParLevel;

      #endregion
   }

   /// <summary>
   /// One quantity record of an order row, keyed by order, row and status code, with its package
   /// unit and optional reason codelist item.
   /// </summary>
   public class OrderRowQuantity
   {
      #region constants

      private const string OrderRowQuantityStatement = @"
            select 
                OrderRowQty.ORDRQ_Qty as Quantity,
                OrderRowQty.ORDRQ_Unit as PackageUnitName,
                OrderRowQty.ORDRQ_UnitQty as PackageUnitQuantity,
                OrderRowQty.CL_Key_Reason as ReasonClKey,
                OrderRowQty.CL_Id_Reason as ReasonClId
            from OrderRowQty 
            where OrderRowQty.ORD_TID = @ordTid
            and OrderRowQty.ORDR_ID = @ordrId
            and OrderRowQty.ORDRQ_ID = @ordrqId";

      #endregion

      #region constructor

      /// <summary>
      /// The quantity id doubles as the status code. For example, 3 becomes Ordered, while an
      /// unmapped id such as 0 throws before any query runs. A null order id is queried as 0, and a
      /// missing row throws RecordNotFoundException.
      /// </summary>
      internal OrderRowQuantity(int? orderInternalId, int orderRowInternalId, int orderRowQuantityId, Product produdct)
      {
         Status = _statusConcverter.Convert(orderRowQuantityId);
         _product = produdct;
         using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(OrderRowQuantityStatement, true,
                                                                                       new DbIntParameter("ordTid", orderInternalId ?? 0),
                                                                                       new DbIntParameter("ordrId", orderRowInternalId),
                                                                                       new DbIntParameter("ordrqId", orderRowQuantityId)))
         {
            if (readerRow == null)
            {
               throw new RecordNotFoundException();
            }

            FillFieldsFromDataReader(readerRow);
         }
      }

      #endregion

      #region public properties

      public OrderItemQtyStatus Status { get; }

      public decimal Qty { get; private set; }

      public string PackageUnitName { get; private set; }

      public decimal? PackageUnitQty { get; private set; }

      public ProductPackage ProductPackage => _productPackage.Value;

      public CodelistItem Reason => _reason.Value;

      #endregion

      #region private methods

      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {
         // A null quantity in the database reads as 0.
         Qty = readerRow.GetDecimalValue("Quantity") ?? 0;
         PackageUnitName = readerRow.GetStringValue("PackageUnitName", true);
         PackageUnitQty = readerRow.GetDecimalValue("PackageUnitQuantity");
         // The package is looked up by unit name on first access. It is null when the object has
         // no product or the row has no unit name.
         _productPackage = new Lazy<ProductPackage>(() =>
         {
            if (_product == null || PackageUnitName == null)
            {
               return null;
            }

            return _product.GetPackage(PackageUnitName);
         });

         var reasonKey = readerRow.GetIntValue("ReasonClKey");
         var reasonId = readerRow.GetIntValue("ReasonClId");
         // The reason item is resolved only when both the codelist id and key columns hold values;
         // either one null gives a null Reason.
         _reason = new Lazy<CodelistItem>(() =>
         {
            if (!reasonKey.HasValue || !reasonId.HasValue)
            {
               return null;
            }

            return CodelistItemCollection.GetCodelistItem((CodelistItemId)reasonId.Value, reasonKey.Value);
         });
      }
      #endregion

      #region private variables

      private Product _product;
      private Lazy<ProductPackage> _productPackage;
      private Lazy<CodelistItem> _reason;
      private OrderItemQtyStatusToDbValueConverter _statusConcverter = new OrderItemQtyStatusToDbValueConverter();

      #endregion 
   }

   /// <summary>
   /// Quantities of one order row. The base collection receives the key column, table and a filter
   /// limited to this order and row, and builds each item through Load.
   /// </summary>
   public class OrderRowQuantityCollection : BusinessObjectCollection<int, OrderRowQuantity>
   {
      #region constructors
      public OrderRowQuantityCollection(int? orderInternalId, int orderRowInternalId, Product product) 
         : base("OrderRowQty.ORDRQ_ID", "OrderRowQty", "and OrderRowQty.ORD_TID = @ordTid and OrderRowQty.ORDR_ID = @ordrId",
                new DbIntParameter("ordTid", orderInternalId),
                new DbIntParameter("ordrId", orderRowInternalId))
      {
         _orderInternalId = orderInternalId;
         _orderRowInternalId = orderRowInternalId;
         _product = product;
      }
      #endregion

      #region public methods

      /// <summary>
      /// Uses the status enum's numeric value, taken by cast, as the record id.
      /// </summary>
      public OrderRowQuantity GetOrderRowQtyByStatus(OrderItemQtyStatus status)
      {
         return GetObjectByInternalId((int)status);
      }
      #endregion

      #region protected methods and variables

      /// <summary>
      /// Builds one quantity from its id, which runs the single-row query in the OrderRowQuantity
      /// constructor.
      /// </summary>
      protected override OrderRowQuantity Load(int ordrqId)
      {
         return new OrderRowQuantity(_orderInternalId, _orderRowInternalId, ordrqId, _product);
      }

      #endregion

      #region private variables

      private int? _orderInternalId;
      private int _orderRowInternalId;
      private Product _product;

      #endregion
   }

   /// <summary>
   /// Per-user choice of order search fields, stored as JSON under a named configuration. It is
   /// cached after the first read, and Id, WholesalerName and PONumber are used when nothing usable
   /// is stored.
   /// </summary>
   public class OrderSearchFieldConfiguration
   {
      #region constructors
      internal OrderSearchFieldConfiguration(User blUser)
      {
         _blUser = blUser;

         _jsonConfigurationRepository = new JsonConfigurationRepository();

         // Maps stored field names to enum values. The name for OrderSearchField.OrderProductName
         // is "OrderProductName", not the constant's own name.
         _fieldsDictionary = new Dictionary<string, OrderSearchField>
                             {
            [OrderId] = OrderSearchField.Id,
            [WholesalerName] = OrderSearchField.WholesalerName,
            [PONumber] = OrderSearchField.PONumber,
            [OrderedProductName] = OrderSearchField.OrderProductName,
            [OrderedProductLongName] = OrderSearchField.OrderedProductLongName,
            [OrderedProductId] = OrderSearchField.OrderedProductId
         };

         _initialSearchFields = new List<OrderSearchField> { OrderSearchField.Id, OrderSearchField.WholesalerName, OrderSearchField.PONumber };
      }
      #endregion

      #region public methods

      /// <summary>
      /// The out value is the stored JSON text; when it is null, the defaults are used. For
      /// example, {"OrderSearchFields":["OrderId","PONumber"]} gives Id then PONumber. An empty
      /// array gives an empty list rather than the defaults. A missing or non-array property gives
      /// the defaults, and an unknown name throws KeyNotFoundException.
      /// </summary>
      public IEnumerable<OrderSearchField> GetOrderSearchFields()
      {
         if (_orderSearchFields == null)
         {
            string nameOfUser;
            _jsonConfigurationRepository.InitConfigurationForUser(OrderSearchFieldsCfg, _blUser, out nameOfUser);

            var json = nameOfUser != null ? JObject.Parse(nameOfUser) : null;

            if (json == null)
            {
               _orderSearchFields = _initialSearchFields;
               return _orderSearchFields;
            }
            var orderSearchJToken = json[OrderSearchFieldsNoJTokenKey];

            var fields = new List<OrderSearchField>();
            if (orderSearchJToken != null && orderSearchJToken.Type == JTokenType.Array)
            {
               foreach (var x in (JArray)orderSearchJToken)
               {
                  var fieldName = x.ToString();
                  var orderSearchField = _fieldsDictionary[fieldName];
                  fields.Add(orderSearchField);
               }

               _orderSearchFields = fields;
            }
            else
            {
               _orderSearchFields = _initialSearchFields;
            }
         }

         return _orderSearchFields;
      }

      /// <summary>
      /// An empty selection is refused. Clearing the cache makes the next GetOrderSearchFields
      /// reread the saved value. For example, Id and PONumber are saved as
      /// {"OrderSearchFields":["OrderId","PONumber"]}.
      /// </summary>
      public void SaveProductSearchFields(IEnumerable<OrderSearchField> orderSearchFields)
      {
         var enumerable = orderSearchFields as OrderSearchField[] ?? orderSearchFields.ToArray();
         if (!enumerable.Any())
         {
            throw new InvalidOperationException();
         }

         _orderSearchFields = null;

         var orderSearchFieldsPropertyNames = GetFieldNamesNoJArray(enumerable);

         var value = new JObject(new JProperty(OrderSearchFieldsNoJTokenKey, orderSearchFieldsPropertyNames)).ToString();
         _jsonConfigurationRepository.SaveConfigurationForUser(OrderSearchFieldsCfg, _blUser, value);
      }

      /// <summary>
      /// Passes the fields straight to full-text search without saving or caching them.
      /// </summary>
      public void ApplyFieldsForFullTextSearch(IEnumerable<OrderSearchField> orderSearchFields)
      {
         FullTextSearchOrder.UpdateFinalOrdersSearchFields(orderSearchFields);
      }

      #endregion

      #region private methods

      private JArray GetFieldNamesNoJArray(IEnumerable<OrderSearchField> orderSearchFields)
      {
         var fieldNames = new JArray();
         foreach (OrderSearchField productSearchField in orderSearchFields)
         {
            // Reverse lookup by value; an enum value with no entry in the map makes First throw
            // InvalidOperationException.
            var fieldName = _fieldsDictionary.First(x => x.Value.Equals(productSearchField)).Key;
            fieldNames.Add(fieldName);
         }

         return fieldNames;
      }
      #endregion

      #region private variables

      private const string OrderSearchFieldsCfg = "OrderSearchFields";
      private const string OrderSearchFieldsNoJTokenKey = "OrderSearchFields";
      private readonly User _blUser;
      private JsonConfigurationRepository _jsonConfigurationRepository;
      private Dictionary<string, OrderSearchField> _fieldsDictionary;

      private const string OrderId = "OrderId";
      private const string WholesalerName = "WholesalerName";
      private const string PONumber = "PONumber";
      private const string OrderedProductName = "OrderProductName";
      private const string OrderedProductLongName = "OrderedProductLongName";
      private const string OrderedProductId = "OrderedProductId";

      #endregion

      #region private members

      private IEnumerable<OrderSearchField> _orderSearchFields;

      private IEnumerable<OrderSearchField> _initialSearchFields;
      #endregion
   }

   /// <summary>
   /// Standard item kind holding a codelist value. The internal constructor always makes it
   /// read-only, while the protected one lets a subclass choose.
   /// </summary>
   public class OrderStandardItemType : OrderItemType
   {
      #region constructors

      internal OrderStandardItemType(CodelistItem itemValue)
      {
         ItemValue = itemValue;
         _isReadOnly = true;
      }

      protected OrderStandardItemType(CodelistItem itemValue, bool isReadOnly)
      {
         ItemValue = itemValue;
         _isReadOnly = isReadOnly;
      }

      #endregion

      #region properties

      public override OrderItemTypeType Type => OrderItemTypeType.Standard;

      public override bool IsReadOnly => _isReadOnly;

      public CodelistItem Value => ItemValue;

      protected CodelistItem ItemValue;
      private readonly bool _isReadOnly;

      #endregion
   }

   /// <summary>
   /// Maps order statuses to their stored text; Cancelled is stored as "Storno".
   /// </summary>
   internal class OrderStatusToDbValueConverter
   {
      #region constants
      private const string Accepted = "Accepted";
      private const string Cancelled = "Storno";
      private const string Created = "Created";
      private const string Delivered = "Delivered";
      private const string Shipped = "Shipped";
      #endregion

      internal string Convert(OrderStatus status)
      {
         return Items[status];
      }

      internal OrderStatus Convert(string status)
      {
         // Matching ignores case, so "created" and "CREATED" both give Created. A null or unlisted
         // text matches nothing and makes First throw InvalidOperationException.
         return Items.First(x => string.Compare(status, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
      }

      private static readonly Dictionary<OrderStatus, string> Items =
         new Dictionary<OrderStatus, string>
            {
               {
                  OrderStatus.Accepted, Accepted
               },
               {
                  OrderStatus.Cancelled, Cancelled
               },
               {
                  OrderStatus.Created, Created
               },
               {
                  OrderStatus.Delivered, Delivered
               },
               {
                  OrderStatus.Shipped, Shipped
               }
            };
   }
}

namespace Ixritec.BusinessLayer.Documents.Orders
{
   using System;
   using Ixritec.BusinessLayer.Documents.Orders.Repository;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// <para>
   /// Represents a Customer Order Product Inventory item of an <see cref="Order"/>s related <see cref="Ixritec.BusinessLayer.Customers.Customer"/>'s
   /// tied to one <see cref="Ixritec.BusinessLayer.Products.Product"/> item.
   /// </para>
   /// </summary>
   public class CustomerOrderProductInventory
   {
      private const string SqlStatement =
      @"
         select CustomerInventoryInternalId as InternalId,
                Quantity as Quantity,
                UnitName as UnitName,
                UnitQuantity as UnitQty
           from TemporaryOrderCustomerInventory
          where OrderInternalId = @orderId
            and CustomerInternalId = @customerId
            and ProductInternalId = @productId";


      private readonly OrderTemporaryRepository _orderTemporaryRepository;

      private decimal?                          _quantity;
      private int?                              _unitQty;
      private string                            _unitName;
      private string                            _temporaryInternalId;

      /// <summary>
      /// Loads any stored inventory row for this order, customer and product at construction; when
      /// none exists, the fields stay null.
      /// </summary>
      internal CustomerOrderProductInventory(OrderProduct product)
      {
         OrderProduct = product;

         using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                   SqlStatement,
                   true,
                   new DbIntParameter("productId", product.ProductInternalId),
                   new DbStringParameter("orderId", product.OrderDraft.TemporaryOrderInternalId),
                   new DbIntParameter("customerId", product.OrderDraft.Customer.CustomerInternalId)))
         {
            FillFieldsFromDataReader(dataReaderRow);
         }

         // Created after the read; Set and Remove use it to write to the server.
         _orderTemporaryRepository = new OrderTemporaryRepository();
      }

      internal OrderProduct OrderProduct { get; set; }

      /// <summary>
      /// Without a stored row, a new GUID is made on first access and then reused, so Set and
      /// Remove address the same entry.
      /// </summary>
      internal string TemporaryInternalId
      {
         get
         {
            if (string.IsNullOrWhiteSpace(_temporaryInternalId))
               _temporaryInternalId = Guid.NewGuid().ToString();

            return _temporaryInternalId;
         }
      }

      /// <summary>
      /// <para>
      /// Accumulated Quantity of prior inventoried same Products in other orders of the related
      /// <see cref="Ixritec.BusinessLayer.Customers.Customer"/>.
      /// </para>
      /// </summary>
      public decimal? Quantity
      {
         get
         {
            return _quantity;
         }
         private set
         {
            _quantity = value;
         }
      }

      /// <summary>
      /// <para>
      /// Finalized UnitQTY in Base order level of a prior inventoried same Product in other orders of the related
      /// <see cref="Ixritec.BusinessLayer.Customers.Customer"/>.
      /// </para>
      /// </summary>
      public int? UnitQty
      {
         get
         {
            return _unitQty;
         }
         private set
         {
            _unitQty = value;
         }
      }

      /// <summary>
      /// <para>
      /// Finalized UnitName of prior inventoried same <see cref="Product"/>s of the related
      /// <see cref="Ixritec.BusinessLayer.Customers.Customer"/>.
      /// </para>
      /// </summary>
      public string UnitName
      {
         get
         {
            return _unitName;
         }
         private set
         {
            _unitName = value;
         }
      }

      /// <summary>
      /// <para>
      /// Sets the object and saves it on the server.
      /// </para>
      /// </summary>
      /// <param name="productPackage"></param>
      /// <param name="quantity"></param>
      public void Set(ProductPackage productPackage,
                      decimal? quantity)
      {
         // The fields change before the server update; if the update throws, the object keeps the
         // new values.
         Quantity = quantity;
         UnitName = productPackage.Name;
         UnitQty  = productPackage.Qty;

         _orderTemporaryRepository.UpdateOrderCustomerProductInventory(this);
      }

      /// <summary>
      /// <para>
      /// Resets the internal fields to empty and deletes the entry on the server.
      /// </para>
      /// </summary>
      public void Remove()
      {
         // The fields are cleared before the delete; TemporaryInternalId is kept, so a later Set
         // reuses the same entry.
         Quantity = null;
         UnitName = null;
         UnitQty  = null;

         _orderTemporaryRepository.DeleteOrderCustomerProductInventory(this);
      }

      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         if (dataReaderRow != null)
         {
            _quantity            = dataReaderRow.GetDecimalValue("Quantity");
            UnitQty              = dataReaderRow.GetIntValue("UnitQty");
            UnitName             = dataReaderRow.GetStringValue("UnitName");
            _temporaryInternalId = dataReaderRow.GetStringValue("InternalId");
         }
      }
   }
}

/*
 * Static data access for per-customer shopping list rows in SQLite. Each public method first
 * checks sqlite_master for the ShoppingListItem table, and when the table is absent it does
 * nothing or returns an empty list. InsertShoppingListItems is an upsert done in two steps: a
 * lookup of the customer and product pair decides whether to run the INSERT or the UPDATE
 * statement. Rows read back become ShoppingListItem objects that carry the customer's id alongside
 * the stored product, quantity and package.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public class ShoppingListItemRepository
    {
        /// <summary>
        /// Selects the literal 1 when the table exists and returns no row otherwise;
        /// ExistsTableShoppingListItem compares the scalar with 1.
        /// </summary>
        private const string CheckIfTableShoppingListItemExistsStatement = @"
         SELECT 1 
         FROM sqlite_master 
         WHERE type='table' 
           AND name='ShoppingListItem' ";

        private const string GetShoppingListItemsForCustomerStatement = @"
         select PRD_ID as ProductId,
                SLI_Quantity as Qty,
                SLI_ProdPack as Package
           from ShoppingListItem
          where CUS_ID = @customerId";

        /// <summary>
        /// The customer and product pair is treated as the row's identity by both the update and
        /// the delete statements.
        /// </summary>
        private const string GetShoppingListItemStatement = @"
         select SLI_Quantity as Qty,
                SLI_ProdPack as Package
           from ShoppingListItem
          where CUS_ID = @customerId
            and PRD_ID = @productId";

        private const string InsertShoppingListItemStatement = @"
         insert into ShoppingListItem
                (CUS_ID,
                 PRD_ID,
                 SLI_Quantity,
                 SLI_ProdPack)
                 values(
                 @customerId,
                 @productId,
                 @quantity,
                 @package)";

        private const string UpdateProductPackageStatement = @"
         Update ShoppingListItem
            Set SLI_Quantity = @quantity,
                SLI_ProdPack = @package 
          where CUS_ID = @customerId
            and PRD_ID= @productId";

        private const string DeleteShoppingListItemStatement = @"
         delete from ShoppingListItem 
          where CUS_ID = @customerId
            and PRD_ID = @productId";

        public static IEnumerable<ShoppingListItem> GetShoppingListItems(Customer customer)
        {
            var shoppingListItems = new List<ShoppingListItem>();
            // Without the table the result is an empty list rather than an error.
            if (ExistsTableShoppingListItem())
            {
                using (var reader = DatabaseContext.Current.Database.ExecuteQuery(GetShoppingListItemsForCustomerStatement, true,
                    new DbIntParameter("customerId", customer.CustomerInternalId)))
                {
                    foreach (DbDataReaderData dataRow in reader)
                    {
                        var item = new ShoppingListItem(
                            customer.CustomerInternalId,
                            dataRow.GetIntValue("ProductId") ?? default(int),
                            dataRow.GetDecimalValue("Qty"),
                            dataRow.GetStringValue("Package", true));

                        shoppingListItems.Add(item);
                    }
                }
            }
            return shoppingListItems;
        }

        public static void InsertShoppingListItems(Customer customer, Product product, decimal? qty, string packageName)
        {
            if (ExistsTableShoppingListItem())
            {
                // Only whether a row exists matters here; its stored quantity and package are
                // replaced either way.
                var itemToAdd = GetShoppingListItem(customer, product);
                if (itemToAdd == null)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertShoppingListItemStatement, true,
                        new DbIntParameter("customerId", customer.CustomerInternalId),
                        new DbIntParameter("productId", product.ProductInternalId),
                        new DbDecimalParameter("quantity", qty),
                        new DbStringParameter("package", packageName, true));
                }
                else
                {
                    // The update writes both columns from the arguments, keyed by the same pair
                    // that was just found.
                    DatabaseContext.Current.Database.ExecuteNonQuery(UpdateProductPackageStatement, true,
                        new DbIntParameter("customerId", customer.CustomerInternalId),
                        new DbIntParameter("productId", product.ProductInternalId),
                        new DbDecimalParameter("quantity", qty),
                        new DbStringParameter("package", packageName, true));
                }
            }
        }

        public static void DeleteShoppingListItem(Customer customer, Product product)
        {
            // A delete that matches no row changes nothing.
            if (ExistsTableShoppingListItem())
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteShoppingListItemStatement, true,
                    new DbIntParameter("customerId", customer.CustomerInternalId),
                    new DbIntParameter("productId", product.ProductInternalId));
            }
        }

        private static ShoppingListItem GetShoppingListItem(Customer customer, Product product)
        {
            ShoppingListItem item = null;
            // Has no table check of its own; its only caller, InsertShoppingListItems, has already
            // confirmed the table exists.
            using (var resultReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetShoppingListItemStatement, true,
                new DbIntParameter("customerId", customer.CustomerInternalId),
                new DbIntParameter("productId", product.ProductInternalId)))
            {
                if (resultReader != null)
                {
                    // The ids come from the arguments rather than the row, since the query
                    // filtered on exactly those values.
                    item = new ShoppingListItem(customer.CustomerInternalId, product.ProductInternalId, resultReader.GetDecimalValue("Qty"), resultReader.GetStringValue("Package", true));
                }
            }

            return item;
        }

        private static bool ExistsTableShoppingListItem()
        {
            var exists = DatabaseContext.Current.Database.ExecuteScalar<int>(CheckIfTableShoppingListItemExistsStatement, false);
            return exists == 1;
        }
    }
}

/*
 * Stores basket items in a local ProductBasketItems table, with one row per item keyed by a Guid
 * and linked to an activity. Each database call runs through CustomTaskScheduler.Schedule and is
 * awaited. On the Unspecified and AndroidTablet platforms, inserts and deletes are also copied to
 * the customer's shopping list, and InitProductBasket rebuilds an activity's basket from that
 * list. When rows are read back, a stored package name is matched against the product's current
 * packages. UpdateProductPackagesAsync clears any package name that no longer exists for its
 * product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Product = Ixritec.ApplicationLayer.Products.Product;
using ProductPackage = Ixritec.ApplicationLayer.Products.ProductPackage;

namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
   internal class ProductBasketRepository
   {
      /// <summary>
      /// Quantity allows three decimal places, and Package holds at most 10 characters. Both
      /// columns may be null, which means an item without a chosen package or quantity.
      /// </summary>
      private const string CreateTableStatement = @"
         CREATE TABLE IF NOT EXISTS ""ProductBasketItems""
         (
            ""ProductBasketItemId""  UNIQUEIDENTIFIER not null
           ,""ProductId"" integer NOT NULL
           ,""ActivityId"" integer NULL
           ,""Quantity"" numeric(10,3) NULL
           ,""Package""  varchar(10) NULL
           ,PRIMARY KEY (""ProductBasketItemId"")
         )";

      /// <summary>
      /// This clears both quantity and package on every row of the product that uses the stale
      /// package name, not only on one item.
      /// </summary>
      private const string UpdateProductPackageStatement = @"
         Update ProductBasketItems
                Set Quantity = null,
                    Package = null 
               where ProductId = @productId
               and Package= @productPackage";

      private const string GetProducBasketItemsForActivityStatement = @"
         SELECT ProductBasketItemId,
                ProductId,
                Quantity,
                Package
         FROM ProductBasketItems
         WHERE ActivityId = @activityId";

      /// <summary>
      /// This returns one row per basket item, so the same ProductId can appear more than once.
      /// </summary>
      private const string GetAllProducBasketItemIdsStatement = @"
         SELECT ProductId,
                Package
         FROM ProductBasketItems";

      private const string DeleteProductBasketItemStatement = @"
         DELETE from ProductBasketItems where ProductBasketItemId = @productBasketItemId";

      /// <summary>
      /// The placeholder is replaced with a comma-joined list of integer product ids. Every row for
      /// those products is deleted, whatever its activity.
      /// </summary>
      private const string DeleteMultipleProductBasketItemsStatement = @"
         DELETE from ProductBasketItems where ProductId in (%delete%)";

      private const string DeleteMultipleProductBasketItemIdsMacro = "%delete%";

      private const string DeleteAllProductBasketFromActivityItemStatement = @"
         DELETE from ProductBasketItems where ActivityId = @activityId";

      private const string InsertProductBasketItemStatement = @"
         INSERT into ProductBasketItems
                (ProductBasketItemId,
                 ProductId,
                 Quantity,
                 Package,
                 ActivityId)
                 values(
                 @productBasketItemId,
                 @productId,
                 @quantity,
                 @package,
                 @activityId)";

      internal async Task CreateTableAsync()
      {
         // IF NOT EXISTS makes repeated calls leave an existing table and its rows untouched.
         await CustomTaskScheduler.Schedule(() => ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(CreateTableStatement, false));
      }

      /// <summary>
      /// Rebuilds the items of one activity. Each row loads its product and all of that product's
      /// packages, so the cost grows with the number of rows. The list is filled inside the
      /// scheduled work and is returned only after that work has been awaited.
      /// </summary>
      internal async Task<List<ProductBasketItem>> GetProductBasketItemsAsync(CustomerActivity activity)
      {
         List<ProductBasketItem> result = new List<ProductBasketItem>();
         await CustomTaskScheduler.Schedule(() =>
                                            {
                                               using (var dbDataReader = ApplicationSessionContext.Instance.AlDatabase.ExecuteQuery(GetProducBasketItemsForActivityStatement,
                                                                                                                                    new DbIntParameter("activityId", activity.ActivityInternalId)))
                                               {
                                                  foreach (DbDataReaderData dbDataReaderData in dbDataReader)
                                                  {
                                                     Guid productBasketItemId = dbDataReaderData.GetGuidValue("ProductBasketItemId");
                                                     // ProductId is declared NOT NULL, so .Value always
                                                     // has a value here.
                                                     int productId = dbDataReaderData.GetIntValue("ProductId").Value;
                                                     decimal? quantity = dbDataReaderData.GetDecimalValue("Quantity");
                                                     string productPackage = dbDataReaderData.GetStringValue("Package");

                                                     var product = new BusinessLayer.Products.Product(productId);
                                                     BusinessLayer.Products.ProductPackageCollection blpackages = product.GetAllPackages();
                                                     blpackages.LoadItems();
                                                     // The name match is case-sensitive. A null or
                                                     // outdated stored name finds no package, and the
                                                     // item then gets a null package instead of failing.
                                                     BusinessLayer.Products.ProductPackage blPackage = blpackages.FirstOrDefault(x => x.Name.Equals(productPackage));
                                                     var product2 = new Product(product);
                                                     var package = blPackage != null ? new ProductPackage(blPackage) : null;
                                                     result.Add(new ProductBasketItem(productBasketItemId,
                                                                                      product2,
                                                                                      package,
                                                                                      quantity,
                                                                                      activity));
                                                  }
                                               }
                                            });
         return result;
      }

      internal async Task<List<int>> GetProductBasketItemIdsAsync()
      {
         List<int> result = new List<int>();
         await CustomTaskScheduler.Schedule(() =>
                                            {
                                               using (var dbDataReader = ApplicationSessionContext.Instance.AlDatabase.ExecuteQuery(GetAllProducBasketItemIdsStatement))
                                               {
                                                  // Only ProductId is projected and duplicates are
                                                  // kept. The Package column that the query also
                                                  // returns is ignored.
                                                  result.AddRange(dbDataReader.Select(dbDataReaderData => dbDataReaderData.GetIntValue("ProductId").Value));
                                               }
                                            });
         return result;
      }

      /// <summary>
      /// On the Unspecified and AndroidTablet platforms, this replaces the activity's rows with one
      /// new row per shopping list item. The delete runs first so that calling this again does not
      /// duplicate items. On other platforms it does nothing.
      /// </summary>
      internal async Task InitProductBasket(CustomerActivity customerActivity)
      {
         if ((ApplicationSessionContext.Instance.PlatformType == PlatformType.Unspecified) || (ApplicationSessionContext.Instance.PlatformType == PlatformType.AndroidTablet))
         {
            await DeleteAllProductBasketItemsFromActivity(customerActivity);
            // The customer is fetched before scheduling because the scheduled delegate is
            // synchronous and cannot await.
            Customer customer = await customerActivity.GetCustomerAsync();
            await CustomTaskScheduler.Schedule(() =>
                                               {
                                                  IEnumerable<ShoppingListItem> shoppingListItems = ShoppingListItemRepository.GetShoppingListItems(customer.BlCustomer);

                                                  foreach (ShoppingListItem shoppingListItem in shoppingListItems)
                                                  {
                                                     ApplicationSessionContext.Instance
                                                                              .AlDatabase.ExecuteNonQuery(InsertProductBasketItemStatement,
                                                                                                          new DbGuidParameter("productBasketItemId", Guid.NewGuid()),
                                                                                                          new DbIntParameter("productId", shoppingListItem.ProductInternalId),
                                                                                                          new DbDecimalParameter("quantity", shoppingListItem.Quantity),
                                                                                                          new DbStringParameter("package", shoppingListItem.PackageName),
                                                                                                          new DbIntParameter("activityId", customerActivity.ActivityBl.ActivityInternalId));
                                                  }
                                               });
         }
      }

      /// <summary>
      /// Finds basket rows whose package name is no longer among the product's packages and clears
      /// their package and quantity. For example, a row for product 7 with package "BOX", when
      /// product 7 now has only "PCS" and "CASE", ends up with both columns null.
      /// </summary>
      internal async Task UpdateProductPackagesAsync()
      {
         var productBasketItemsPackageNames = new List<ProductPackageWithProductId>();
         var blProductPackageNames = new List<ProductPackageWithProductId>();
         await CustomTaskScheduler.Schedule(() =>
                                            {
                                               using (var dbDataReader = ApplicationSessionContext.Instance.AlDatabase.ExecuteQuery(GetAllProducBasketItemIdsStatement))
                                               {
                                                  foreach (DbDataReaderData dbDataReaderData in dbDataReader)
                                                  {
                                                     string productPackage = dbDataReaderData.GetStringValue("Package");

                                                     int productInternalId = dbDataReaderData.GetIntValue("ProductId").Value;
                                                     // Rows with a blank package have nothing that could
                                                     // go stale, so they are not checked. Their product's
                                                     // packages are still collected.
                                                     if (!string.IsNullOrWhiteSpace(productPackage))
                                                     {
                                                        productBasketItemsPackageNames.Add(new ProductPackageWithProductId(productInternalId, 
                                                                                                                           productPackage));
                                                     }
                                                     var product = new BusinessLayer.Products.Product(productInternalId);
                                                     BusinessLayer.Products.ProductPackageCollection blpackages = product.GetAllPackages();
                                                     blpackages.LoadItems();
                                                     blProductPackageNames.AddRange(blpackages.Select(x => new ProductPackageWithProductId(productInternalId, 
                                                                                                                                           x.Name)));
                                                  }
                                               }
                                               // The pair must match on both product id and package
                                               // name, and names are compared ordinally. A
                                               // product's package list is collected once for each
                                               // row of that product, which only repeats entries
                                               // and does not change the result.
                                               var productBasketItemsToUpdate = productBasketItemsPackageNames.Select(x => x)
                                                                                                              .Where(x => !blProductPackageNames.Any(y => x.ProductId == y.ProductId 
                                                                                                                                                       && x.PackageName == y.PackageName)).ToList();
                                               if (productBasketItemsToUpdate.Count > 0)
                                               {
                                                  // A pair that appears for several rows runs the same
                                                  // UPDATE again. After the first run, Package is null
                                                  // and the repeat matches no rows.
                                                  foreach (ProductPackageWithProductId productBasketItemsNotExisting in productBasketItemsToUpdate)
                                                  {
                                                     ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(UpdateProductPackageStatement, 
                                                                                                                   new DbIntParameter("productId", productBasketItemsNotExisting.ProductId), 
                                                                                                                   new DbStringParameter("productPackage", productBasketItemsNotExisting.PackageName));
                                                  }
                                               }
                                            });
      }

      /// <summary>
      /// An empty Id marks a new item. It gets a Guid before the insert, so a later call sees it as
      /// existing and does not insert it again. Existing items are deleted only when they have an
      /// order context and are not ordered; all others are left unchanged.
      /// </summary>
      internal async Task StoreChangesAsync(IEnumerable<ProductBasketItem> items)
      {
         foreach (ProductBasketItem productBasketItem in items)
         {
            if (productBasketItem.Id == Guid.Empty)
            {
               productBasketItem.Id = Guid.NewGuid();
               await Insert(productBasketItem);
            }
            else
            {
               if (productBasketItem.HasOrderContext
                && productBasketItem.OrderedStatus == OrderedStatus.NotOrdered)
               {
                  await Delete(productBasketItem);
               }
            }
         }
      }

      /// <summary>
      /// Deletes every given item, whatever its id or order status, and copies each delete to the
      /// shopping list as Delete does.
      /// </summary>
      internal async Task StoreOnlyDeleteChangesAsync(IEnumerable<ProductBasketItem> items)
      {
         foreach (ProductBasketItem productBasketItem in items)
         {
            await Delete(productBasketItem);
         }
      }

      internal async Task DeleteAllProductBasketItemsFromActivity(CustomerActivity activity)
      {
         await
            CustomTaskScheduler.Schedule(() => ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(DeleteAllProductBasketFromActivityItemStatement, 
                                                                                                             new DbIntParameter("activityId", activity.ActivityInternalId)));
      }

      /// <summary>
      /// The values are product ids, not item Guids. With an empty input, no statement runs at all,
      /// so an empty "in ()" list is never sent.
      /// </summary>
      internal async Task DeleteMultiple(IEnumerable<int> basketItemsToDeleteIds)
      {
         if (basketItemsToDeleteIds.Any())
         {
            await CustomTaskScheduler.Schedule(() =>
                                               ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(DeleteMultipleProductBasketItemsStatement.Replace(DeleteMultipleProductBasketItemIdsMacro,
                                                                                                                                                               String.Join(",", basketItemsToDeleteIds))));
         }
      }

      /// <summary>
      /// The item's Id must already be set, as StoreChangesAsync does. A missing package is stored
      /// as a null Package column.
      /// </summary>
      private async Task Insert(ProductBasketItem productBasketItem)
      {
         await CustomTaskScheduler.Schedule(() => ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(InsertProductBasketItemStatement,
                                                                                                                new DbGuidParameter("productBasketItemId", productBasketItem.Id),
                                                                                                                new DbIntParameter("productId", productBasketItem.Product.BlProduct.ProductInternalId),
                                                                                                                new DbDecimalParameter("quantity", productBasketItem.Quantity),
                                                                                                                new DbStringParameter("package", (productBasketItem.Package != null) ? productBasketItem.Package.Name : null),
                                                                                                                new DbIntParameter("activityId", productBasketItem.Activity.ActivityBl.ActivityInternalId)));
         if ((ApplicationSessionContext.Instance.PlatformType == PlatformType.Unspecified) || (ApplicationSessionContext.Instance.PlatformType == PlatformType.AndroidTablet))
         {
            Customer customer = await productBasketItem.Activity.GetCustomerAsync();
            await CustomTaskScheduler.Schedule(() => ShoppingListItemRepository.InsertShoppingListItems(customer.BlCustomer,
                                                                                                        productBasketItem.Product.BlProduct,
                                                                                                        productBasketItem.Quantity,
                                                                                                        productBasketItem.Package != null ? productBasketItem.Package.Name : null));
         }
      }

      /// <summary>
      /// The basket row is deleted by its Guid. The shopping list delete gets only the customer and
      /// the product, not the package or the quantity.
      /// </summary>
      private async Task Delete(ProductBasketItem productBasketItem)
      {
         await CustomTaskScheduler.Schedule(() => ApplicationSessionContext.Instance
                                                                           .AlDatabase.ExecuteNonQuery(DeleteProductBasketItemStatement, 
                                                                                                       new DbGuidParameter("productBasketItemId", productBasketItem.Id)));
         if ((ApplicationSessionContext.Instance.PlatformType == PlatformType.Unspecified) || (ApplicationSessionContext.Instance.PlatformType == PlatformType.AndroidTablet))
         {
            Customer customer = await productBasketItem.Activity.GetCustomerAsync();
            await CustomTaskScheduler.Schedule(() => ShoppingListItemRepository.DeleteShoppingListItem(customer.BlCustomer, 
                                                                                                       productBasketItem.Product.BlProduct));
         }
      }
   }
}

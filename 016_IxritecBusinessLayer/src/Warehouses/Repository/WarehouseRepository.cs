/*
 * Records stock moving into or out of a warehouse. SaveLoad and SaveUnload first keep only items
 * with a positive quantity. If any remain, they run inside one transaction: they generate ids for
 * a new ProdMove header and write them back onto the editable object, insert the header, insert
 * one numbered ProdMoveRow per item, and then change the on-hand quantity in ProdAvail for that
 * product and warehouse. A load adds to an existing stock row or creates one. An unload subtracts
 * from it, or deletes the row when the unloaded quantity reaches or exceeds what is on hand.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

namespace Ixritec.BusinessLayer.Warehouses.Repository
{
    internal class WarehouseRepository
    {
        /// <summary>
        /// One header per move. The compensation and customer ids may be null, and the date comes
        /// from CurrentDateTime.
        /// </summary>
        private const string InsertProdMoveStatement = @"
         insert into ProdMove(
            PM_TID, 
            PM_IntType, 
            PM_ID, 
            PM_CompensationID, 
            PM_Date, 
            PM_Status, 
            CUS_ID, 
            USR_ID, 
            STO_ID)
         values (
            @pmTid,
            @type,
            @pmId,
            @compensationId,
            @date,
            @status,
            @customerId,
            @userId,
            @depotId)";

        /// <summary>
        /// PMR_Row holds the item's position within the move, starting at 1, not a product id.
        /// </summary>
        private const string InsertProdMoveItemStatement = @"
         insert into ProdMoveRow(
            PM_TID, 
            PMR_Row, 
            PRD_ID, 
            PMR_Quantity)
         values (
            @pmTid,
            @itemId,
            @productId,
            @qty)";

        /// <summary>
        /// Used only when no ProdAvail row exists yet for the product and warehouse.
        /// </summary>
        private const string InsertProdAvailStatement = @"
         insert into ProdAvail(
            PRD_ID, 
            STO_ID, 
            PRA_Quantity)
         values (
            @productId,
            @depotId,
            @qty)";

        private const string UpdateProdAvailStatement = @"
         update ProdAvail
            set PRA_Quantity = PRA_Quantity + @qty
         where PRD_ID = @productId
           and STO_ID = @depotId";

        /// <summary>
        /// Unloads delete the stock row rather than storing zero or a negative quantity.
        /// </summary>
        private const string DeleteProdAvailStatement = @"
         delete from ProdAvail
          where ProdAvail.PRD_ID = @productId
            and ProdAvail.STO_ID = @depotId";

        /// <summary>
        /// Read before each stock change to choose between insert and update, or between delete and
        /// update.
        /// </summary>
        private const string ProdAvailAvailStatement = @"
         select ProdAvail.PRA_Quantity as Quantity
           from ProdAvail
          where ProdAvail.PRD_ID = @productId
            and ProdAvail.STO_ID = @depotId";

        /// <summary>
        /// The type text marks the direction of a move, and both directions are created with the
        /// status "Created".
        /// </summary>
        private const string ProdMoveLoadType = "Stock in";
        private const string ProdMoveUnloadType = "Stock out";
        private const string ProdMoveStatusCreate = "Created";

        internal void SaveLoad(EditableLoad editableLoad, Customer customer, int? compensationInternalId)
        {
            // A null quantity counts as 0, so null, zero and negative items are all dropped. For
            // example, quantities 5, null, 0 and -2 leave one item. With none left, nothing is
            // written and no ids are generated.
            List<EditableLoadItem> editableLoadItems = editableLoad.EditableLoadItems.Where(x => x.Quantity.GetValueOrDefault() > 0M).ToList();

            if (editableLoadItems.Count > 0)
            {
                int? customerInternalId = customer == null ? default(int?) : customer.CustomerInternalId;

                // The header, its rows and the stock changes are grouped in one transaction.
                DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                {
                    // Ids are generated for the device of the warehouse's user. The internal id
                    // becomes PM_TID and the prefixed id becomes PM_ID. Both are stored on
                    // editableLoad before the insert, so the caller can read them after the call.
                    DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(editableLoad.Warehouse.User.Device);

                    editableLoad.LoadInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.ProductMoveInternalId);
                    editableLoad.LoadId = databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.ProductMoveId);

                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertProdMoveStatement, true,
                            new DbIntParameter("pmTid", editableLoad.LoadInternalId),
                            new DbStringParameter("type", ProdMoveLoadType, true),
                            new DbStringParameter("pmId", editableLoad.LoadId, true),
                            new DbIntParameter("compensationId", compensationInternalId),
                            new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()),
                            new DbStringParameter("status", ProdMoveStatusCreate, true),
                            new DbIntParameter("customerId", customerInternalId),
                            new DbIntParameter("userId", editableLoad.Warehouse.User.UserInternalId),
                            new DbIntParameter("depotId", editableLoad.Warehouse.WarehouseInternalId));

                    // The counter is incremented before each insert, so the first row is 1 and the
                    // numbers follow the filtered list order.
                    int itemId = 0;

                    foreach (EditableLoadItem editableLoadItem in editableLoadItems)
                    {
                        itemId++;

                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertProdMoveItemStatement, true,
                                new DbIntParameter("pmTid", editableLoad.LoadInternalId),
                                new DbIntParameter("itemId", itemId),
                                new DbIntParameter("productId", editableLoadItem.Product.ProductInternalId),
                                new DbDecimalParameter("qty", editableLoadItem.Quantity));

                        using (DbDataReaderRow prodAvailInfo = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProdAvailAvailStatement, true,
                                new DbIntParameter("productId", editableLoadItem.Product.ProductInternalId),
                                new DbIntParameter("depotId", editableLoad.Warehouse.WarehouseInternalId)))
                        {
                            // No stock row yet means the loaded quantity becomes the whole on-hand
                            // amount.
                            if (prodAvailInfo == null)
                            {
                                DatabaseContext.Current.Database.ExecuteNonQuery(InsertProdAvailStatement, true,
                                        new DbIntParameter("productId", editableLoadItem.Product.ProductInternalId),
                                        new DbIntParameter("depotId", editableLoad.Warehouse.WarehouseInternalId),
                                        new DbDecimalParameter("qty", editableLoadItem.Quantity));
                            }
                            else
                            {
                                // An existing row is increased by the loaded quantity. For
                                // example, 7 on hand with 3 loaded gives 10.
                                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateProdAvailStatement, true,
                                        new DbDecimalParameter("qty", editableLoadItem.Quantity),
                                        new DbIntParameter("productId", editableLoadItem.Product.ProductInternalId),
                                        new DbIntParameter("depotId", editableLoad.Warehouse.WarehouseInternalId));
                            }
                        }
                    }
                });
            }
        }

        internal void SaveUnload(EditableUnload editableUnload, Customer customer, int? compensationInternalId)
        {
            // Uses the same positive-quantity filter as SaveLoad, so an unload with no positive
            // items writes nothing.
            List<EditableUnloadItem> editableUnloadItems = editableUnload.EditableUnloadItems.Where(x => x.Quantity.GetValueOrDefault() > 0M).ToList();

            if (editableUnloadItems.Count > 0)
            {
                int? customerInternalId = customer == null ? default(int?) : customer.CustomerInternalId;

                DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                {
                    // Turns the unloaded quantity negative for the shared update statement, which
                    // only adds.
                    const int sign = -1;

                    DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(editableUnload.Warehouse.User.Device);

                    // As with loads, the generated ids are written onto editableUnload before the
                    // header insert.
                    editableUnload.UnloadInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.ProductMoveInternalId);
                    editableUnload.UnloadId = databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.ProductMoveId);

                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertProdMoveStatement, true,
                            new DbIntParameter("pmTid", editableUnload.UnloadInternalId),
                            new DbStringParameter("type", ProdMoveUnloadType, true),
                            new DbStringParameter("pmId", editableUnload.UnloadId, true),
                            new DbIntParameter("compensationId", compensationInternalId),
                            new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()),
                            new DbStringParameter("status", ProdMoveStatusCreate, true),
                            new DbIntParameter("customerId", customerInternalId),
                            new DbIntParameter("userId", editableUnload.Warehouse.User.UserInternalId),
                            new DbIntParameter("depotId", editableUnload.Warehouse.WarehouseInternalId));

                    // Row numbering restarts at 1 for each move.
                    int itemId = 0;

                    foreach (EditableUnloadItem editableUnloadItem in editableUnloadItems)
                    {
                        itemId++;

                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertProdMoveItemStatement, true,
                                new DbIntParameter("pmTid", editableUnload.UnloadInternalId),
                                new DbIntParameter("itemId", itemId),
                                new DbIntParameter("productId", editableUnloadItem.Product.ProductInternalId),
                                new DbDecimalParameter("qty", editableUnloadItem.Quantity));

                        using (DbDataReaderRow prodAvailInfo = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProdAvailAvailStatement, true,
                                new DbIntParameter("productId", editableUnloadItem.Product.ProductInternalId),
                                new DbIntParameter("depotId", editableUnload.Warehouse.WarehouseInternalId)))
                        {
                            // With no stock row, or no more stock than is unloaded, no row is
                            // left, so on-hand stock ends at zero.
                            if (prodAvailInfo == null || prodAvailInfo.GetDecimalValue("Quantity") <= editableUnloadItem.Quantity)
                            {
                                // For example, 3 on hand with 5 unloaded deletes the row.
                                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteProdAvailStatement, true,
                                        new DbIntParameter("productId", editableUnloadItem.Product.ProductInternalId),
                                        new DbIntParameter("depotId", editableUnload.Warehouse.WarehouseInternalId));
                            }
                            else
                            {
                                // Reached only when stock is strictly greater than the unloaded
                                // quantity, so the result stays positive. For example, 10 on hand
                                // with 4 unloaded leaves 6.
                                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateProdAvailStatement, true,
                                        new DbDecimalParameter("qty", sign * editableUnloadItem.Quantity),
                                        new DbIntParameter("productId", editableUnloadItem.Product.ProductInternalId),
                                        new DbIntParameter("depotId", editableUnload.Warehouse.WarehouseInternalId));
                            }
                        }
                    }
                });
            }
        }
    }
}

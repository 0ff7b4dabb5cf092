/*
 * Keeps a running record of how much of each product quota has been spent and computes the amount
 * spent so far for an order being edited. InsertProductQuotaSpendings writes one
 * ProductQuotaSpending row per ordered product and applicable quota and adds the same amount to a
 * snapshot table chosen by quota type; RevertProductQuotaSpendings subtracts an order's rows from
 * those snapshots and then deletes them; GetSpentValueForQuota reads snapshots and spending rows
 * back. All statements run on DatabaseContext.Current.Database, and booking the same order twice
 * without a revert in between adds its amounts to the snapshots twice.
 */
namespace Ixritec.BusinessLayer.Products.Quota
{
    using Infrastructure;
    using Infrastructure.Database;
    using Infrastructure.Database.DbWrappers;
    using Infrastructure.Database.IdGenerator;
    using System;
    
    internal class ProductQuotaSpendingRepository
    {
        /// <summary>
        /// Spent = stored spending for the quota's type + eaches of the quota's product in the
        /// temporary order − spending already recorded for this order, so the order's own earlier
        /// booking is replaced by its current temporary items instead of being counted again.
        /// PerOrder and PerActivity sum spending rows; PerCustomer and InTotal read snapshots,
        /// InTotal using the territory snapshot when the quota has a territory; an unknown type or
        /// missing row gives 0. Example: InTotal snapshot 100, temporary order 2 × 6 eaches, 5
        /// recorded for the order: 100 + 12 − 5 = 107. For PerOrder the first and last terms
        /// cancel, leaving only the temporary order.
        /// </summary>
        private const string SpentStatement = @"
            select (coalesce(
                    case (ProductQuotaForSpending.PQ_IntType)
                    when 'PerOrder'
                           then (select (sum(ProductQuotaSpending.PQS_Amount))
                                   from ProductQuotaSpending
                                  where ProductQuotaSpending.PQ_ID = ProductQuotaForSpending.PQ_ID
                                    and ProductQuotaSpending.ORD_TID = @orderInternalId)
                       when 'PerActivity'
                           then (select (sum(ProductQuotaSpending.PQS_Amount))
                                   from ProductQuotaSpending
                                  where ProductQuotaSpending.PQ_ID = ProductQuotaForSpending.PQ_ID
                                    and ProductQuotaSpending.APP_ID = @appointmentInternalId)
                       when 'PerCustomer'
                           then (select ProductQuotaPerCustomerSnapshot.PQPCS_SpentAtCustomer
                                   from ProductQuotaPerCustomerSnapshot
                                  where ProductQuotaPerCustomerSnapshot.PQ_ID = ProductQuotaForSpending.PQ_ID
                                    and ProductQuotaPerCustomerSnapshot.CUS_ID = @customerInternalId)
                       when 'InTotal'
                           then case when ProductQuotaForSpending.TER_ID is null
                                        then (select ProductQuotaInTotalSnapshot.PQITS_Spent
                                                from ProductQuotaInTotalSnapshot
                                               where ProductQuotaInTotalSnapshot.PQ_ID = ProductQuotaForSpending.PQ_ID)
                                    else (select ProductQuotaTerritorySnapshot.PQTS_SpentOnTerritory
                                            from ProductQuotaTerritorySnapshot
                                           where ProductQuotaTerritorySnapshot.PQ_ID = ProductQuotaForSpending.PQ_ID
                                             and ProductQuotaTerritorySnapshot.TER_ID = @territoryInternalId)
                           end
                       else
                            0
                       end
                    , 0)) 
                    + 
                    (coalesce((select (sum(TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM))
                                 from TemporaryOrderItem
                                where ProductQuotaForSpending.PRD_ID = TemporaryOrderItem.ProductInternalId
                                  and TemporaryOrderItem.OrderInternalId = @temporaryOrderInternalId)
                    , 0)) 
                    - 
                    (select coalesce(sum(ProductQuotaSpending.PQS_Amount), 0)
                       from ProductQuotaSpending
                      where ProductQuotaSpending.ORD_TID = @orderInternalId
                        and ProductQuotaSpending.PQ_ID = ProductQuotaForSpending.PQ_ID)
            as Spent
            from ProductQuota as ProductQuotaForSpending
           where ProductQuotaForSpending.PQ_ID = @productQuotaInternalId";

        /// <summary>
        /// Records one spending row; PQS_Adjusted is written as 0 and PQS_SpentAt receives the
        /// current date and time.
        /// </summary>
        private const string InsertProductQuotaSpendingStatement = @"
            insert into ProductQuotaSpending (
                PQS_ID,
                PQ_ID,
                ST_ID,
                TER_ID,
                CUS_ID,
                APP_ID,
                ORD_TID,
                PQS_Amount,
                PQS_SpentAt,
                USR_ID,
                PQS_Adjusted) 
            VALUES (
                @productQuotaSpendingInternalId,
                @productQuotaInternalId,
                @salesTeamInternalId,
                @territoryInternalId,
                @customerInternalId,
                @appointmentInternalId,
                @orderInternalId,
                @amount,
                @currentDateTIme,
                @userInternalId,
                0)";

        /// <summary>
        /// Removes every spending row of the order, across all quotas.
        /// </summary>
        private const string RemoveProductQuotaSpendingStatement = @"
            delete FROM ProductQuotaSpending
             where ORD_TID = @orderInternalId";

        /// <summary>
        /// Accumulates instead of overwriting: the stored value becomes the amount plus the
        /// existing value, or just the amount when no row exists yet, e.g. 40 stored and 10 spent
        /// gives 50.
        /// </summary>
        private const string UpdateProductQuotaInTotalSnapshotStatement = @"
            insert or replace
            into ProductQuotaInTotalSnapshot(
                PQ_ID,
                PQITS_Spent)
            values(
                @productQuotaInternalId,
                @amount + coalesce((select PQITS_Spent 
                                      from ProductQuotaInTotalSnapshot 
                                     where PQ_ID = @productQuotaInternalId), 0))
        ";

        /// <summary>
        /// Same accumulation as the total snapshot, kept per quota and territory pair.
        /// </summary>
        private const string UpdateProductQuotaInTotalTerritorySnapshotStatement = @"
            insert or replace
            into  ProductQuotaTerritorySnapshot(
                PQ_ID,
                TER_ID,
                PQTS_SpentOnTerritory)
            values(
                @productQuotaInternalId,
                @territoryInternalId,
                @amount + coalesce((select PQTS_SpentOnTerritory
                                      from ProductQuotaTerritorySnapshot
                                     where PQ_ID = @productQuotaInternalId
                                       and TER_ID = @territoryInternalId), 0))
        ";

        /// <summary>
        /// Same accumulation, kept per quota and customer pair.
        /// </summary>
        private const string UpdateProductQuotaPerCustomerSnapshot = @"
            insert or replace 
            into ProductQuotaPerCustomerSnapshot(
                    PQ_ID,
                    CUS_ID,
                    PQPCS_SpentAtCustomer)
            values(
                    @productQuotaInternalId,
                    @customerInternalId,
                    @amount + coalesce((select PQPCS_SpentAtCustomer
                                          from ProductQuotaPerCustomerSnapshot
                                         where PQ_ID = @productQuotaInternalId
                                           and CUS_ID = @customerInternalId), 0))";

        /// <summary>
        /// Subtracts from each total snapshot the sum of this order's spending rows for its quota;
        /// only quotas that have such rows are touched.
        /// </summary>
        private const string LowerSpendingsFromInTotalSnapshot = @"
            update ProductQuotaInTotalSnapshot
               set PQITS_Spent = PQITS_Spent - (
            select coalesce(sum(ProductQuotaSpending.PQS_Amount), 0)
              from ProductQuotaSpending
             where ProductQuotaSpending.ORD_TID = @orderInternalId
                                                    and ProductQuotaSpending.PQ_ID = ProductQuotaInTotalSnapshot.PQ_ID)
             where ProductQuotaInTotalSnapshot.PQ_ID in (
            select ProductQuotaSpending.PQ_ID
              from ProductQuotaSpending
             where ProductQuotaSpending.ORD_TID = @orderInternalId)";

        /// <summary>
        /// Same subtraction per quota and territory, touching only snapshot rows that have a
        /// matching spending row of the order.
        /// </summary>
        private const string LowerSpendingsFromTerritorySnapshot = @"
            update ProductQuotaTerritorySnapshot
               set PQTS_SpentOnTerritory = PQTS_SpentOnTerritory - (
            select coalesce(sum(ProductQuotaSpending.PQS_Amount), 0)
              from ProductQuotaSpending
             where ProductQuotaSpending.ORD_TID = @orderInternalId
                                                                     and ProductQuotaSpending.PQ_ID = ProductQuotaTerritorySnapshot.PQ_ID
                                                                     and ProductQuotaSpending.TER_ID = ProductQuotaTerritorySnapshot.TER_ID)
             where exists(
            select ProductQuotaSpending.PQ_ID
              from ProductQuotaSpending
             where ProductQuotaSpending.ORD_TID = @orderInternalId
                          and ProductQuotaSpending.PQ_ID = ProductQuotaTerritorySnapshot.PQ_ID
                          and ProductQuotaSpending.TER_ID = ProductQuotaTerritorySnapshot.TER_ID)";

        /// <summary>
        /// Same subtraction per quota and customer pair.
        /// </summary>
        private const string LowerSpendingsFromCustomerSnapshot = @"
            update ProductQuotaPerCustomerSnapshot
               set PQPCS_SpentAtCustomer = PQPCS_SpentAtCustomer - (
            select coalesce(sum(ProductQuotaSpending.PQS_Amount), 0)
              from ProductQuotaSpending
             where ProductQuotaSpending.ORD_TID = @orderInternalId
                                                                      and ProductQuotaSpending.PQ_ID = ProductQuotaPerCustomerSnapshot.PQ_ID
                                                                      and ProductQuotaSpending.CUS_ID = ProductQuotaPerCustomerSnapshot.CUS_ID)
             where exists(
            select ProductQuotaSpending.PQ_ID
              from ProductQuotaSpending
             where ProductQuotaSpending.ORD_TID = @orderInternalId             
                          and ProductQuotaSpending.PQ_ID = ProductQuotaPerCustomerSnapshot.PQ_ID
                          and ProductQuotaSpending.CUS_ID = ProductQuotaPerCustomerSnapshot.CUS_ID)";

        private const string ProductQuotaPerOrderSpendingStatement = @"
            select ProductQuotaSpending.PQ_ID
              from ProductQuotaSpending
             where ProductQuotaSpending.ORD_TID = @orderInternalId";

        private const string ProductQuotaAmountPerOrderSpendingStatement = @"
            select coalesce(sum(ProductQuotaSpending.PQS_Amount), 0)
              from ProductQuotaSpending
             where ProductQuotaSpending.ORD_TID = @orderInternalId";

        /// <summary>
        /// Runs SpentStatement for one quota in the context of an order draft and returns its
        /// single value.
        /// </summary>
        internal decimal GetSpentValueForQuota(ProductQuota productQuota, Documents.Orders.OrderDraft orderDraft)
        {            
            decimal spentValueForQuota;
            
            var db = DatabaseContext.Current.Database;
            
            // Activity and territory may be absent and are then passed as null parameters; the
            // territory is only read by the statement when the quota's TER_ID is set, which is
            // also when productQuota.Territory supplies it.
            using (var spentReader = db.ExecuteQueryTopOne(
                SpentStatement,
                true,
                new DbIntParameter("productQuotaInternalId", productQuota.ProductQuotaInternalId),
                new DbIntParameter("orderInternalId", orderDraft.OrderInternalId),
                new DbStringParameter("temporaryOrderInternalId", orderDraft.TemporaryOrderInternalId, true),
                new DbIntParameter("appointmentInternalId", orderDraft.Activity?.ActivityInternalId),
                new DbIntParameter("customerInternalId", orderDraft.Customer.CustomerInternalId),
                new DbIntParameter("territoryInternalId", productQuota.Territory?.TerritoryInternalId)))
            {
                // A null Spent column is returned as 0.
                spentValueForQuota = spentReader.GetDecimalValue("Spent").GetValueOrDefault(decimal.Zero);
            }

            return spentValueForQuota;
        }

        /// <summary>
        /// Books the products of the draft's temporary order against their quotas: for each ordered
        /// product with a PRD_ID it loads the quotas that apply for this draft, inserts a spending
        /// row carrying the product's ProductAmount and updates the matching snapshot.
        /// </summary>
        internal void InsertProductQuotaSpendings(Documents.Orders.OrderDraft orderDraft)
        {
            using (var orderedProducts = orderDraft.OrderTemporaryRepository.Value.GetOrderedProducts(orderDraft.TemporaryOrderInternalId))
            {
                // These IDs are the same for every ordered product, so they are read once before
                // the loop.
                var salesTeam = orderDraft.SalesTeam.SalesTeamInternalId;
                var customer = orderDraft.Customer.CustomerInternalId;
                var appointment = orderDraft.Activity?.ActivityInternalId;
                var order = orderDraft.OrderInternalId;

                foreach (var orderedProduct in orderedProducts)
                {
                    var productInternalId = orderedProduct.GetIntValue("PRD_ID");
                    // A missing ProductAmount is booked as 0, while rows without PRD_ID are
                    // skipped entirely.
                    var productAmount = orderedProduct.GetDecimalValue("ProductAmount").GetValueOrDefault(0);

                    if (productInternalId.HasValue)
                    {
                        var quotas = new ProductQuotaCollection(productInternalId.Value, orderDraft);
                        quotas.LoadItems();

                        foreach (var quota in quotas)
                        {
                            // The territory comes from the quota, not from the order, and decides
                            // below which InTotal snapshot receives the amount.
                            var territory = quota.Territory?.TerritoryInternalId;

                            var idGenerationService = new DatabaseIdGenerator(orderDraft.User.Device);
                            // A new ID is generated for every spending row, from the user's
                            // device.
                            var spendingId = idGenerationService.GenerateTabId(DatabaseTable.ProductQuotaSpending);

                            DatabaseContext.Current.Database.ExecuteNonQuery(
                                InsertProductQuotaSpendingStatement,
                                true,
                                new DbIntParameter("productQuotaSpendingInternalId", spendingId),
                                new DbIntParameter("productQuotaInternalId", quota.ProductQuotaInternalId),
                                new DbIntParameter("salesTeamInternalId", salesTeam),
                                new DbIntParameter("territoryInternalId", territory),
                                new DbIntParameter("customerInternalId", customer),
                                new DbIntParameter("appointmentInternalId", appointment),
                                new DbIntParameter("orderInternalId", order),
                                new DbDecimalParameter("amount", productAmount),
                                new DbDateTimeParameter("currentDateTIme", CurrentDateTime.Instance.Get()),
                                new DbIntParameter("userInternalId", orderDraft.User.UserInternalId)
                            );

                            // The snapshot updated here mirrors the branch SpentStatement reads
                            // for the same type, so each booked amount shows up in later spent
                            // queries.
                            switch (quota.Type)
                            {
                                case ProductQuotaType.InTotal:
                                    {
                                        // A quota without a territory accumulates into the total
                                        // snapshot, one with a territory into that territory's
                                        // snapshot.
                                        if (!territory.HasValue)
                                        {
                                            DatabaseContext.Current.Database.ExecuteNonQuery(
                                                    UpdateProductQuotaInTotalSnapshotStatement,
                                                    true,
                                                    new DbIntParameter("productQuotaInternalId", quota.ProductQuotaInternalId),
                                                    new DbDecimalParameter("amount", productAmount));
                                        }
                                        else
                                        {
                                            DatabaseContext.Current.Database.ExecuteNonQuery(
                                                    UpdateProductQuotaInTotalTerritorySnapshotStatement,
                                                    true,
                                                    new DbIntParameter("productQuotaInternalId", quota.ProductQuotaInternalId),
                                                    new DbIntParameter("territoryInternalId", territory),
                                                    new DbDecimalParameter("amount", productAmount));
                                        }

                                        break;
                                    }
                                case ProductQuotaType.PerCustomer:
                                    {
                                        DatabaseContext.Current.Database.ExecuteNonQuery(
                                                 UpdateProductQuotaPerCustomerSnapshot,
                                                 true,
                                                 new DbIntParameter("productQuotaInternalId", quota.ProductQuotaInternalId),
                                                 new DbDecimalParameter("amount", productAmount),
                                                 new DbIntParameter("customerInternalId", customer));
                                        break;
                                    }

                                // These types have no snapshot: SpentStatement sums their
                                // ProductQuotaSpending rows directly, so the inserted row is
                                // enough.
                                case ProductQuotaType.PerActivity:
                                case ProductQuotaType.PerOrder:
                                    {
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes InsertProductQuotaSpendings for one order: each snapshot is lowered by the
        /// order's spending rows, then the rows are deleted. A null order ID does nothing.
        /// </summary>
        internal void RevertProductQuotaSpendings(int? orderInternalId)
        {
            if (orderInternalId.HasValue)
            {
                var db = DatabaseContext.Current.Database;

                // The three lowering statements read the order's ProductQuotaSpending rows, so
                // they have to run before the delete; deleting first would leave the snapshots
                // unchanged.
                db.ExecuteNonQuery(LowerSpendingsFromInTotalSnapshot, false, new DbIntParameter("orderInternalId", orderInternalId));
                db.ExecuteNonQuery(LowerSpendingsFromTerritorySnapshot, false, new DbIntParameter("orderInternalId", orderInternalId));
                db.ExecuteNonQuery(LowerSpendingsFromCustomerSnapshot, false, new DbIntParameter("orderInternalId", orderInternalId));
                // Deleting the rows also removes PerOrder and PerActivity spending, which is kept
                // only in this table.
                db.ExecuteNonQuery(RemoveProductQuotaSpendingStatement, false, new DbIntParameter("orderInternalId", orderInternalId));             
            }
        }
    }
}

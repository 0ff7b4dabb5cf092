/*
 * Loads one budget's figures for a single territory from its BudgetTerritoryAssignment row, joined
 * to the Budget row, and lets the running totals be refreshed later. The constructor runs one
 * query and throws RecordNotFoundException when no row matches. Otherwise FillFieldsFromDataReader
 * copies the row into the properties, and building the Territory is put off until it is first
 * read. ReloadTotals reruns a narrower query for commitment and spending only, using the territory
 * and budget ids set in the constructor.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Territories;

namespace Ixritec.BusinessLayer.Budgets
{
    public class Budget : BudgetData
    {

        /// <summary>
        /// Holds both ids of this budget and territory pairing; assigned only in the constructor
        /// and exposed through PrimaryKey.
        /// </summary>
        private readonly BudgetPrimaryKey _budgetPrimaryKey;

        /// <summary>
        /// The join condition limits the result to the assignment row of the requested territory,
        /// so the top row taken by the constructor is that pairing.
        /// </summary>
        private const string SelectStatement =
           "\r\n         SELECT BudgetTerritoryAssignment.BTA_TotalAmount as TotalAmount," +
           "\r\n                BudgetTerritoryAssignment.BTA_TerritoryAmount as TerritoryAmount," +
           "\r\n                BudgetTerritoryAssignment.BTA_TotalCommitment as TotalCommitment," +
           "\r\n                BudgetTerritoryAssignment.BTA_TotalSpending as TotalSpending," +
           "\r\n                BudgetTerritoryAssignment.BTA_SpendableOnSubterritories as SpendableOnSubterritories" +
           "\r\n         from Budget" +
           "\r\n         join BudgetTerritoryAssignment " +
           "\r\n               on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID" +
           "\r\n              and BudgetTerritoryAssignment.TER_ID = @territoryId" +
           "\r\n         where Budget.BUD_ID = @budgetId";

        /// <summary>
        /// Reads only the two running totals; no join is needed because the assignment table
        /// carries both ids.
        /// </summary>
        private const string SelectReloadTotalsStatement =
           "\r\n         SELECT BudgetTerritoryAssignment.BTA_TotalCommitment as TotalCommitment," +
           "\r\n                BudgetTerritoryAssignment.BTA_TotalSpending as TotalSpending" +
           "\r\n         from BudgetTerritoryAssignment" +
           "\r\n         where BudgetTerritoryAssignment.BUD_ID = @budgetId" +
           "\r\n           and BudgetTerritoryAssignment.TER_ID = @territoryId";

        internal Budget(int budgetInternalId, int territoryInternalId)
            : base(budgetInternalId)
        {
            // Must be set before the query below, whose territoryId parameter reads this property.
            TerritoryInternalId = territoryInternalId;

            _budgetPrimaryKey.BudgetInternalId = budgetInternalId;
            _budgetPrimaryKey.TerritoryInternalId = territoryInternalId;

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectStatement, true,
                         new DbIntParameter[] { new DbIntParameter("territoryId", TerritoryInternalId),
                                                new DbIntParameter("budgetId", BudgetInternalId) }))
            {
                // No row means this budget has no assignment to the territory, or the budget id
                // does not exist.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }

            // The territory is loaded only on the first read of Territory, so constructing a
            // budget costs one query.
            _territory = new Lazy<Territory>(() =>
            {
                return new Territory(TerritoryInternalId);
            });
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // TotalAmount is filled from the territory-specific amount column, and null columns
            // fall back to 0, or to false for the flag.
            TotalAmount = dataReaderRow.GetDecimalValue("TerritoryAmount") ?? 0;

            TotalCommitment = dataReaderRow.GetDecimalValue("TotalCommitment") ?? 0;

            TotalSpending = dataReaderRow.GetDecimalValue("TotalSpending") ?? 0;

            SpendableOnSubterritories = dataReaderRow.GetBoolValue("SpendableOnSubterritories") ?? false;
        }

        public BudgetPrimaryKey PrimaryKey
        {
            get
            {
                return _budgetPrimaryKey;
            }
        }

        public decimal TotalAmount { get; internal set; }

        public decimal TotalCommitment { get; internal set; }

        public decimal TotalSpending { get; internal set; }

        private readonly Lazy<Territory> _territory;

        public Territory Territory
        {
            get
            {
                return _territory.Value;
            }
        }

        internal bool SpendableOnSubterritories { get; private set; }

        internal int TerritoryInternalId { get; set; }

        /// <summary>
        /// Refreshes only commitment and spending; TotalAmount and SpendableOnSubterritories keep
        /// their loaded values.
        /// </summary>
        internal void ReloadTotals()
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectReloadTotalsStatement, true,
                          new DbIntParameter[] { new DbIntParameter("territoryId", TerritoryInternalId),
                                                 new DbIntParameter("budgetId", BudgetInternalId) }))
            {
                // If the assignment row is gone, the previous totals are kept and no error is
                // raised.
                if (dataReaderRow != null)
                {
                    TotalCommitment = dataReaderRow.GetDecimalValue("TotalCommitment") ?? 0;

                    TotalSpending = dataReaderRow.GetDecimalValue("TotalSpending") ?? 0;
                }
            }
        }
    }
}

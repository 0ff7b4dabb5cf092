/*
 * Value type holding a budget id and a territory id; the constructor is internal, so other
 * assemblies use property setters.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    public struct BudgetPrimaryKey
    {
        internal BudgetPrimaryKey(int budgetInternalId, int territoryInternalId) : this() { BudgetInternalId = budgetInternalId; TerritoryInternalId = territoryInternalId; }

        public int BudgetInternalId { get; set; }

        public int TerritoryInternalId { get; set; }
    }
}

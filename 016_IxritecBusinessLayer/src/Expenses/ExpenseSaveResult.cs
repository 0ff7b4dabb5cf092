/*
 * Where an expense save landed: in the database, or in memory pending its parent's save.
 */
namespace Ixritec.BusinessLayer.Expenses
{
    public enum ExpenseSaveResult
    {
        SavedToDatabase,
        SavedToMemoryRelatedParentMustBeSaved,
    }
}

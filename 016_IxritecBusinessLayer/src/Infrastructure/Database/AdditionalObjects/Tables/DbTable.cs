/*
 * Empties one table, named at construction, with a single delete that has no where clause.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    using DbWrappers;

    internal class DbTable
    {
        private const string DeletePrintingViewStatement = @"
         delete from {0}";

        private readonly string _tableName;

        internal DbTable(string tableName)
        {
            _tableName = tableName;
        }

        internal void Clear()
        {
            // The table name is formatted into the text on each call, and the command is not
            // cached.
            DatabaseContext.Current.Database.ExecuteNonQuery(string.Format(DeletePrintingViewStatement, _tableName), false);
        }
    }
}

/*
 * Deletes rows from a table given by name at construction. Delete removes every row.
 * DeleteForActivity removes only the rows whose APP_ID matches, and only for tables built with
 * containsActivity set.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    using DbWrappers;

    internal class EditableTable
    {
        private readonly string _tableName;
        private readonly bool _containsActivity;

        private const string DeleteStatement = @"
         delete from {0}";
        private const string DeleteForActivityStatement = @"
         delete from {0}
          where {0}.APP_ID = @appId";

        internal EditableTable(string tableName, bool containsActivity)
        {
            _tableName = tableName;
            _containsActivity = containsActivity;
        }

        internal void DeleteForActivity(int activityInternalId)
        {
            // For a table built with containsActivity false this call does nothing, so it can be
            // called on every table without a check first.
            if (_containsActivity)
            {
                // The command is cached under its formatted text, so each table name gets its own
                // reused command whose appId value is refreshed on every call.
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    string.Format(DeleteForActivityStatement, _tableName),
                    true,
                    new DbIntParameter("appId", activityInternalId)
                    );
            }
        }

        internal void Delete()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(string.Format(DeleteStatement, _tableName), false);
        }
    }
}

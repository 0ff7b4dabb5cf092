/*
 * Builds the SQL text that applies a downloaded row to a client table, as either an INSERT OR
 * REPLACE or a DELETE whose values are named parameters. When the table has an upload table, the
 * text also respects pending local changes recorded there; otherwise it writes the downloaded
 * values directly. The last statement of each kind and its table name are kept in static fields
 * shared by every caller, so consecutive calls for one table reuse the first text built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data
{
    public static class DownloadStatementBuilder
    {
        /// <summary>
        /// The cache key is the table name only; the parameter list is not compared, so a later
        /// call for the same table with different parameter names gets the earlier text.
        /// </summary>
        private static string _previousInsertOrUpdateStatement;
        private static string _previousInsertOrUpdateTable;
        private static string _previousDeleteStatement;
        private static string _previousIDeleteTable;

        public static string BuildInsertOrUpdateStatement(SyncTablesGetting.SyncClientTable syncClientTable, IEnumerable<DatabaseParameter> paramters)
        {
            if (_previousInsertOrUpdateTable!=syncClientTable.Name)
            {

                // A non-null UploadTable only selects this form; the insert text itself names the
                // upload table as Upload_ plus the table name.
                var result = syncClientTable.UploadTable != null
                    ? BuildInsertOrUpdateStatementWithUploadTable(syncClientTable, paramters)
                    : BuildInsertOrUpdateStatementWithoutUploadTable(syncClientTable.Name, paramters);

                _previousInsertOrUpdateStatement = result;
                _previousInsertOrUpdateTable = syncClientTable.Name;
                return result;
            }
            return _previousInsertOrUpdateStatement;
        }

        public static string BuildDeleteStatement(SyncTablesGetting.SyncClientTable syncClientTable, IEnumerable<DatabaseParameter> paramters)
        {
            if (_previousIDeleteTable != syncClientTable.Name)
            {
                var result = syncClientTable.UploadTable != null
                  ? BuildDeleteStatementWithUploadTable(syncClientTable, paramters)
                  : BuildDeleteStatementWithoutUploadTable(syncClientTable.Name, paramters);
                _previousDeleteStatement = result;
                _previousIDeleteTable = syncClientTable.Name;
                return result;
            }
            return _previousDeleteStatement;
        }

        private static string BuildInsertOrUpdateStatementWithUploadTable(SyncTablesGetting.SyncClientTable syncClientTable, IEnumerable<DatabaseParameter> paramters)
        {
            var tableName = syncClientTable.Name;
            // Key columns are written from the table's PrimaryKeys rather than from this list, so
            // they are removed here to avoid listing them twice.
            var parametersWithoutPrimaryKeys = paramters.Where(x => !syncClientTable.PrimaryKeys.Contains(x.Name)).ToArray();

            // For table T with key Id and one other parameter Name, the text becomes: INSERT OR
            // REPLACE INTO T (Id, Name) select T.Id, case Upload_T.Name when 1 then T.Name else
            // @Name end from T left join Upload_T on Upload_T.Id = T.Id and Upload_T.Action = 'U'
            // where T.Id = @Id union select @Id, @Name where not exists (select 1 from Upload_T
            // where Upload_T.Id = @Id and Upload_T.Action = 'D') and not exists (select 1 from T
            // where T.Id = @Id and 1) limit 1.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(@"INSERT OR REPLACE INTO ");
            stringBuilder.Append(tableName);
            stringBuilder.Append(@" (");
            AddFields(syncClientTable, stringBuilder, parametersWithoutPrimaryKeys, string.Empty);
            stringBuilder.Append(@") select ");

            foreach (var pk in syncClientTable.PrimaryKeys)
                stringBuilder.Append(string.Format(@"{0}.{1}, ", tableName, pk));

            // A value of 1 in the joined upload row's column keeps the local value; otherwise, or
            // when no 'U' row joins, the downloaded parameter is used.
            foreach (DatabaseParameter dataParameter in parametersWithoutPrimaryKeys)
                stringBuilder.Append(string.Format(@"case Upload_{0}.{1} when 1 then {0}.{1} else @{1} end, ",
                    tableName, dataParameter.Name));

            stringBuilder.Remove(stringBuilder.Length - 2, 2);

            string join = string.Join(string.Empty, syncClientTable.PrimaryKeys.Select(x => string.Format("Upload_{0}.{1} = {0}.{1} and ", tableName, x)));

            stringBuilder.Append(string.Format(@" from {0} left join Upload_{0} on {1} Upload_{0}.Action = 'U'", tableName, join));

            string pkWhere = string.Join(string.Empty, syncClientTable.PrimaryKeys.Select(x => string.Format("{0}.{1} = @{1} and ", tableName, x)));
            stringBuilder.Append(string.Format(@" where {0}", pkWhere));
            // Removes only "and ", keeping the space before it, which separates the WHERE clause
            // from the union that follows.
            stringBuilder.Remove(stringBuilder.Length - 4, 4);

            stringBuilder.Append(@"union select ");
            AddFields(syncClientTable, stringBuilder, parametersWithoutPrimaryKeys, @"@");

            string join2 = string.Join(string.Empty, syncClientTable.PrimaryKeys.Select(x => string.Format("Upload_{0}.{1} = @{1} and ", tableName, x)));

            // The downloaded values are inserted only when the key has no pending local delete
            // ('D') and no local row; the literal 1 completes the trailing "and" left in pkWhere.
            stringBuilder.Append(string.Format(@" where not exists (select 1 from Upload_{0} where {1} Upload_{0}.Action = 'D') and not exists (select 1 from {0} where {2}1)", tableName, join2, pkWhere));

            // The second select is empty when the key exists locally, so at most one row is
            // inserted and an existing local row with its merged columns wins.
            stringBuilder.Append(@" limit 1");
            return stringBuilder.ToString();
        }

        private static string BuildInsertOrUpdateStatementWithoutUploadTable(string tableName, IEnumerable<DatabaseParameter> paramters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(@"INSERT OR REPLACE INTO ");
            stringBuilder.Append(tableName);
            stringBuilder.Append(@" (");
            foreach (DatabaseParameter dataParameter in paramters)
                stringBuilder.Append(string.Format(@"{0}, ", dataParameter.Name));
            stringBuilder.Remove(stringBuilder.Length - 2, 2);
            stringBuilder.Append(@") VALUES (");
            foreach (DatabaseParameter dataParameter in paramters)
                stringBuilder.Append(string.Format(@"@{0}, ", dataParameter.Name));
            stringBuilder.Remove(stringBuilder.Length - 2, 2);
            stringBuilder.Append(@")");
            return stringBuilder.ToString();
        }

        private static string BuildDeleteStatementWithUploadTable(SyncTablesGetting.SyncClientTable syncClientTable, IEnumerable<DatabaseParameter> paramters)
        {
            var tableName = syncClientTable.Name;
            var uploadTableName = syncClientTable.UploadTable;

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DELETE FROM ");
            stringBuilder.Append(tableName);
            stringBuilder.Append(" WHERE ");
            foreach (DatabaseParameter dataParameter in paramters)
                stringBuilder.Append(string.Format("{0} = @{0} AND ", dataParameter.Name));

            // Strips the last "AND " so the lowercase "and" appended next continues the same WHERE
            // clause.
            stringBuilder.Remove(stringBuilder.Length - 4, 4);
            stringBuilder.Append("and not exists(select 1 from ");
            stringBuilder.Append(uploadTableName);
            stringBuilder.Append(" where ");
            foreach (DatabaseParameter dataParameter in paramters)
                stringBuilder.Append(string.Format("{0}.{2} = {1}.{2} AND ", uploadTableName, tableName, dataParameter.Name));

            stringBuilder.Append(uploadTableName);
            stringBuilder.Append(".Action in ('U', 'I'))");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Every parameter becomes an equality test, so all values of the downloaded row must match
        /// for a local row to be deleted.
        /// </summary>
        private static string BuildDeleteStatementWithoutUploadTable(string tableName, IEnumerable<DatabaseParameter> paramters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DELETE FROM ");
            stringBuilder.Append(tableName);
            stringBuilder.Append(" WHERE ");
            foreach (DatabaseParameter dataParameter in paramters)
                stringBuilder.Append(string.Format("{0} = @{0} AND ", dataParameter.Name));

            stringBuilder.Remove(stringBuilder.Length - 4, 4);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes the primary keys first, then the other columns, matching the order of the select
        /// lists. The prefix is empty for the column list and @ for the inserted values.
        /// </summary>
        private static void AddFields(SyncTablesGetting.SyncClientTable syncClientTable, StringBuilder statementBuilder, DatabaseParameter[] fieldWithoutPrimaryKeys,
            string fieldPrefix)
        {
            foreach (string primaryKey in syncClientTable.PrimaryKeys)
                statementBuilder.Append(string.Format(@"{0}{1}, ", fieldPrefix, primaryKey));
            foreach (DatabaseParameter dataParameter in fieldWithoutPrimaryKeys)
                statementBuilder.Append(string.Format(@"{0}{1}, ", fieldPrefix, dataParameter.Name));

            statementBuilder.Remove(statementBuilder.Length - 2, 2);
        }
    }
}

/*
 * Converts one downloaded row into the transaction command that applies it to a client table. The
 * row's Action selects a delete or an insert-or-update command. Delete parameters come straight
 * from the row's data. Insert-or-update parameters follow the table's field list: each field takes
 * its value from the row when present, null when absent, and byte-array fields decode Base64 text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data.Delete;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data.InsertUpdate;
using Ixritec.Sync.Client.Core.EventRunning.EventScriptGetting;
using Ixritec.Sync.Client.Core.SyncTableFieldsGetting;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataReading;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data.Converting
{
    public class DownloadDataConvertor : IDownloadDataConvertor
    {
        private readonly IEventScriptGetter eventScriptGetter;
        private readonly ISyncTableFieldsGetter syncTableFieldsGetter;

        public DownloadDataConvertor(IEventScriptGetter eventScriptGetter, ISyncTableFieldsGetter syncTableFieldsGetter)
        {
            this.eventScriptGetter = eventScriptGetter;
            this.syncTableFieldsGetter = syncTableFieldsGetter;
        }

        /// <summary>
        /// Returns a command without running it; the connection is handed to the delete command and
        /// used here only to read the table's fields for an insert-or-update.
        /// </summary>
        public ITransactionCommand ToTransactionCommand(string userId, SyncMode syncMode, SyncRow downloadSyncRow, SyncClientTable syncTable,
            IDatabaseConnection databaseConnection)
        {
            ITransactionCommand downloadInsertOrUpdateEvent;
            // The action text is compared exactly, so any other value, including a differently
            // cased one or null, reaches the ArgumentException below.
            if (downloadSyncRow.Action == "Deletes")
            {
                IEnumerable<DatabaseParameter> databaseParameters = GetDatabaseParametersForDelete(downloadSyncRow);
                downloadInsertOrUpdateEvent = new DownloadDeleteEvent(userId, syncMode, syncTable, databaseParameters, eventScriptGetter,
                    databaseConnection);
            }
            else if (downloadSyncRow.Action == "InsertUpdates")
            {
                IEnumerable<DatabaseParameter> databaseParameters = 
                    GetDatabaseParametersForInsertUpdate(downloadSyncRow, databaseConnection);
                downloadInsertOrUpdateEvent = new DownloadInsertUpdateEvent(userId, syncMode, syncTable, databaseParameters);
            }
            else
                throw new ArgumentException(string.Format("Invalid download action: {0}.", downloadSyncRow.Action));

            return downloadInsertOrUpdateEvent;
        }

        private static IEnumerable<DatabaseParameter> GetDatabaseParametersForDelete(SyncRow downloadSyncRow)
        {
            // Every key in the row becomes a parameter with its value as given, passing false as
            // the third argument whatever the type. The list is built once, so the delete command
            // can enumerate it twice, for binding and for the statement, without rerunning the
            // query.
            return downloadSyncRow.Data.Select(x => new DatabaseParameter(x.Key, x.Value.Value, false)).ToList();
        }

        private IEnumerable<DatabaseParameter> GetDatabaseParametersForInsertUpdate(SyncRow downloadSyncRow,
            IDatabaseConnection databaseConnection)
        {
            // Fields are read for the table named by the row itself, not the syncTable argument,
            // and row keys that are not fields of that table are dropped. Example: fields Id, Name
            // and Photo (byte[]) with row data {Id: 5, Photo: "AQI="} give Id = 5, Name = null and
            // Photo = {1, 2}; only Photo gets true as the third argument.
            return syncTableFieldsGetter.Get(downloadSyncRow.SyncTable.Name, databaseConnection).Select(x => GetParameterForField(x, downloadSyncRow)).ToList();
        }

        private static DatabaseParameter GetParameterForField(DatabaseField syncTableField, SyncRow downloadSyncRow)
        {
            DatabaseParameter result;
            if (HasFieldValueInRow(syncTableField, downloadSyncRow))
            {
                result = GetParameterWithFieldValue(syncTableField, downloadSyncRow);
            }
            else
            {
                result = GetEmptyParameterForField(syncTableField);
            }

            return result;
        }

        private static bool HasFieldValueInRow(DatabaseField syncTableField, SyncRow downloadSyncRow)
        {
            // Presence is tested by key, so a key holding a null value still counts as present and
            // goes through the value path.
            return downloadSyncRow.Data.ContainsKey(syncTableField.Name);
        }

        private static DatabaseParameter GetParameterWithFieldValue(DatabaseField syncTableField, SyncRow downloadSyncRow)
        {
            DatabaseParameter result;
            if (IsFieldBinary(syncTableField))
            {
                result = GetParameterForBinaryField(syncTableField, downloadSyncRow);
            }
            else
            {
                result = GetParameterForNonBinaryField(syncTableField, downloadSyncRow);
            }
            return result;
        }

        private static bool IsFieldBinary(DatabaseField syncTableField)
        {
            return syncTableField.Type == typeof (byte[]);
        }

        private static DatabaseParameter GetParameterForBinaryField(DatabaseField syncTableField, SyncRow downloadSyncRow)
        {
            // The stored value must be a string, or the cast fails; text that is not valid Base64
            // makes FromBase64String throw FormatException.
            byte[] content = Convert.FromBase64String((string)downloadSyncRow.Data[syncTableField.Name].Value);
            return new DatabaseParameter(syncTableField.Name, content, true);
        }

        private static DatabaseParameter GetParameterForNonBinaryField(DatabaseField syncTableField, SyncRow downloadSyncRow)
        {
            return new DatabaseParameter(syncTableField.Name, downloadSyncRow.Data[syncTableField.Name].Value, false);
        }

        private static DatabaseParameter GetEmptyParameterForField(DatabaseField syncTableField)
        {
            DatabaseParameter result;
            if (IsFieldBinary(syncTableField))
            {
                // A missing binary field still passes true, so its null parameter has the same
                // third argument as a present binary value.
                result = new DatabaseParameter(syncTableField.Name, null, true);
            }
            else
            {
                result = new DatabaseParameter(syncTableField.Name, null, false);
            }
            return result;
        }
    }
}

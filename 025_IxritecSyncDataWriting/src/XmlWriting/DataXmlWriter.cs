/*
 * Streams sync rows into nested elements on an IDataDestination. Before each row it uses only the
 * last change kind and the last table to decide which elements to close and open. The constructor
 * opens the Data root with the package id, and rows then go under an InsertUpdates or Deletes
 * section inside Table elements. Inserts and updates sit in their own Inserts or Updates group,
 * while insert-update and delete rows sit directly under Table. Dispose closes whatever is still
 * open, and callers must write deletes before any other kind.
 */
using Ixritec.Sync.DataCommon;
using System;

namespace Ixritec.Sync.DataWriting.XmlWriting
{
    public class DataXmlWriter : IDataXmlWriter
    {
        private readonly IDataDestination _dataDestination;
        /// <summary>
        /// Null until the first row is written; it also tells which group element is currently
        /// open.
        /// </summary>
        private DataType? _lastDataType;
        /// <summary>
        /// Compared with the next row's table to detect a table change, which closes the current
        /// Table element.
        /// </summary>
        private SyncTable _lastSyncTable;
        private bool _disposed;

        public DataXmlWriter(IDataDestination dataDestination, Guid packageId)
        {
            _dataDestination = dataDestination;
            _lastDataType = null;
            _lastSyncTable = null;
            dataDestination.WriteStartElement("Data");
            dataDestination.WriteAttributeString("Id", packageId.ToString());
        }

        public void WriteInsertRow(SyncTable syncTable, DataRow dataRow)
        {
            // The first row opens the section. After deletes, the Deletes section is swapped for
            // InsertUpdates, and a new table closes the old one. A further insert for the same
            // table just adds a row to the open Inserts group.
            if (IsFileEmpty())
            {
                WriteFileStart("InsertUpdates");
                WriteTableStart(syncTable, "Inserts");
            }
            else if (AreThereDeletes())
            {
                // Runs before the swap while _lastDataType is still Delete, so only the Table
                // element is closed.
                WriteTableEnd();
                SwitchToInsertsUpdatesFromDeletes();
                WriteTableStart(syncTable, "Inserts");
            }
            else if (IsTableDifferentThanLast(syncTable))
            {
                WriteTableEnd();
                WriteTableStart(syncTable, "Inserts");
            }
            
            WriteRow(dataRow);
            RememberDataType(DataType.Insert, syncTable);
        }

        public void WriteUpdateRow(SyncTable syncTable, DataRow dataRow)
        {
            if (IsFileEmpty())
            {
                WriteFileStart("InsertUpdates");
                WriteTableStart(syncTable, "Updates");
            }
            else if (AreThereDeletes())
            {
                WriteTableEnd();
                SwitchToInsertsUpdatesFromDeletes();
                WriteTableStart(syncTable, "Updates");
            }
            else if (IsTableDifferentThanLast(syncTable))
            {
                WriteTableEnd();
                WriteTableStart(syncTable, "Updates");
            }
            else if (_lastDataType == DataType.Insert)
            {
                // For the same table after inserts, Inserts is closed and Updates opened, so
                // Insert(B) then Update(B) gives Table B > Inserts > Row, then Updates > Row.
                SwitchFromInsertsToUpdatesOfSameTable();
            }
            
            WriteRow(dataRow);
            RememberDataType(DataType.Update, syncTable);
        }

        public void WriteInsertUpdateRow(SyncTable syncTable, DataRow dataRow)
        {
            if (IsFileEmpty())
            {
                WriteFileStart("InsertUpdates");
                WriteTableStart(syncTable);
            }
            else if (AreThereDeletes())
            {
                WriteTableEnd();
                SwitchToInsertsUpdatesFromDeletes();
                WriteTableStart(syncTable);
            }
            else if (IsTableDifferentThanLast(syncTable))
            {
                WriteTableEnd();
                WriteTableStart(syncTable);
            }
            else if (_lastDataType != DataType.InsertUpdate)
            {
                // Insert-update rows go directly under Table, so an open Inserts or Updates group
                // of the same table is closed first.
                SwitchToInsertUpdates();
            }

            
            WriteRow(dataRow);
            RememberDataType(DataType.InsertUpdate, syncTable);
        }

        public void WriteDeleteRow(SyncTable syncTable, DataRow dataRow)
        {
            // A delete row only opens the Deletes section for the first row or changes table; it
            // never switches sections.
            if (IsFileEmpty())
            {
                WriteFileStart("Deletes");
                WriteTableStart(syncTable);
            }
            else if (IsTableDifferentThanLast(syncTable))
            {
                WriteTableEnd();
                WriteTableStart(syncTable);
            }
            
            WriteRow(dataRow);
            RememberDataType(DataType.Delete, syncTable);
        }

        public int Length => _dataDestination.Length;

        public void Dispose()
        {
            // The guard means a second Dispose writes nothing more.
            if (!_disposed)
            {
                _disposed = true;
                // With no rows written, only the Data root is closed. Otherwise the open group,
                // the table and the section close first.
                if (_lastDataType == DataType.Insert ||
                    _lastDataType == DataType.Update ||
                    _lastDataType == DataType.InsertUpdate)
                {
                    WriteTableEnd();
                    WriteFileEnd("InsertUpdates");
                }
                else if (_lastDataType == DataType.Delete)
                {
                    WriteTableEnd();
                    WriteFileEnd("Deletes");
                }

                _dataDestination.WriteEndElement("Data");
            }
        }

        private bool IsFileEmpty()
        {
            return _lastDataType == null;
        }

        private void WriteFileStart(string subrootElement)
        {
            _dataDestination.WriteStartElement(subrootElement);
        }
        
        /// <summary>
        /// The group element is opened only for inserts and updates.
        /// </summary>
        private void WriteTableStart(SyncTable syncTable, string tableRootElement = null)
        {
            _dataDestination.WriteStartElement("Table");
            _dataDestination.WriteAttributeString("schema", syncTable.Schema);
            _dataDestination.WriteAttributeString("name", syncTable.Name);
            _dataDestination.WriteAttributeString("syncDefinition", syncTable.SyncDefinition);
            if (tableRootElement != null)
            {
                _dataDestination.WriteStartElement(tableRootElement);
            }
        }

        private bool IsTableDifferentThanLast(SyncTable syncTable)
        {
            // Uses SyncTable's != operator, which without an overload compares references, so the
            // same table should be passed as the same instance.
            return _lastSyncTable != syncTable;
        }

        /// <summary>
        /// Relies on _lastDataType still naming the previous row's kind, so it must run before
        /// RememberDataType.
        /// </summary>
        private void WriteTableEnd()
        {
            if (_lastDataType == DataType.Update)
            {
                _dataDestination.WriteEndElement("Updates");
            }
            else if (_lastDataType == DataType.Insert)
            {
                _dataDestination.WriteEndElement("Inserts");
            }

            _dataDestination.WriteEndElement("Table");
        }

        private void WriteRow(DataRow row)
        {
            _dataDestination.WriteStartElement("Row");
            // Each column becomes an attribute named after its key; a null Data throws here.
            foreach (var kvp in row.Data)
            {
                _dataDestination.WriteAttributeString(kvp.Key, kvp.Value);
            }
            _dataDestination.WriteEndElement("Row");
        }

        private void RememberDataType(DataType operation, SyncTable syncTable)
        {
            // Must run after the row is written, since the checks above read the previous state.
            _lastSyncTable = syncTable;
            _lastDataType = operation;
        }

        private void SwitchFromInsertsToUpdatesOfSameTable()
        {
            _dataDestination.WriteEndElement("Inserts");
            _dataDestination.WriteStartElement("Updates");
        }
        
        private void SwitchToInsertUpdates()
        {
            if (_lastDataType == DataType.Insert)
            {
                _dataDestination.WriteEndElement("Inserts");
            }
            
            if (_lastDataType == DataType.Update)
            {
                _dataDestination.WriteEndElement("Updates");
            }
        }

        private bool AreThereDeletes()
        {
            return _lastDataType == DataType.Delete;
        }

        private void SwitchToInsertsUpdatesFromDeletes()
        {
            _dataDestination.WriteEndElement("Deletes");
            _dataDestination.WriteStartElement("InsertUpdates");
        }
        
        private void WriteFileEnd(string subrootElement)
        {
            _dataDestination.WriteEndElement(subrootElement);
        }
    }
}

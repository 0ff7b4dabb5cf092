/*
 * Drives the writing of one data package. It opens an XML writer for the destination and package
 * id, then feeds it every delete row, table by table in descending sequence order. After that it
 * writes each table's inserts, updates and insert-updates, with tables in ascending order. The
 * writer turns this call order into nested elements, so the order used here decides the document
 * layout.
 */
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.DataWriting.XmlWriting;
using System;
using System.Collections.Generic;

namespace Ixritec.Sync.DataWriting
{
    public class DataWriter<T> : IDataWriter<T>
        where T : SyncTable
    {
        private readonly IDataXmlWriterFactory dataXmlWriterFactory;

        public DataWriter(IDataXmlWriterFactory dataXmlWriterFactory)
        {
            this.dataXmlWriterFactory = dataXmlWriterFactory;
        }

        public void Write(
            IDataSource<T> dataSource,
            IDataDestination dataDestination, 
            Guid packageId)
        {
            // Disposing the writer closes any open table and section elements and the Data root,
            // even if writing throws.
            using (var dataXmlWriter = dataXmlWriterFactory.Create(dataDestination, packageId))
            {
                // Deletes must come before any insert or update, because the writer can switch
                // from its Deletes section to InsertUpdates but not back.
                IterateIfNotNull(
                    dataSource.GetTables(TableOrder.SequenceNumberDescending), 
                    table => WriteDeletesForTable(table, dataSource, dataXmlWriter));
                
                IterateIfNotNull(
                    dataSource.GetTables(TableOrder.SequenceNumberAscending), 
                    table =>
                    {
                        // Within a table the three kinds are written in this order. The writer
                        // closes Inserts when Updates start and closes either group when
                        // insert-updates start.
                        WriteInsertsForTable(table, dataSource, dataXmlWriter);
                        WriteUpdatesForTable(table, dataSource, dataXmlWriter);
                        WriteInsertUpdatesForTable(table, dataSource, dataXmlWriter);
                    });
            }
        }

        /// <summary>
        /// Null sequences from the data source are treated as empty rather than throwing.
        /// </summary>
        private static void IterateIfNotNull<TItem>(
            IEnumerable<TItem> items, 
            Action<TItem> action)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    action(item);
                }
            }
        }
        
        private static void WriteInsertsForTable(
            T syncTable, 
            IDataSource<T> dataSource, 
            IDataXmlWriter dataXmlWriter)
        {
            IterateIfNotNull(
                dataSource.GetTableData(syncTable, DataType.Insert), 
                row => dataXmlWriter.WriteInsertRow(syncTable, row));
        }
        
        private static void WriteUpdatesForTable(
            T syncTable, 
            IDataSource<T> dataSource, 
            IDataXmlWriter dataXmlWriter)
        {
            IterateIfNotNull(
                dataSource.GetTableData(syncTable, DataType.Update),
                row => dataXmlWriter.WriteUpdateRow(syncTable, row));
        }
        
        private static void WriteInsertUpdatesForTable(
            T syncTable, 
            IDataSource<T> dataSource, 
            IDataXmlWriter dataXmlWriter)
        {
            IterateIfNotNull(
                dataSource.GetTableData(syncTable, DataType.InsertUpdate),
                row => dataXmlWriter.WriteInsertUpdateRow(syncTable, row));
        }
        
        private static void WriteDeletesForTable(
            T syncTable, 
            IDataSource<T> dataSource, 
            IDataXmlWriter dataXmlWriter)
        {
            IterateIfNotNull(
                dataSource.GetTableData(syncTable, DataType.Delete),
                row => dataXmlWriter.WriteDeleteRow(syncTable, row));
            
        }
    }
}

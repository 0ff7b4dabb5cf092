/*
 * Streams rows out of a sync XML file, one row per ReadNext call. Two pieces of state carry over
 * between calls: the table resolved from the latest Table start element, and the name of the
 * latest action element (Inserts, Updates, Deletes or InsertUpdates). Both are cleared on the
 * matching end element. Each Row start element becomes a SyncRow that carries this state plus the
 * element's attributes, and reading pauses there until the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.DataReading.SyncTablesStoring;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.Sync.DataReading
{
    public class SyncRowsReader : ISyncRowsReader
    {
        private readonly Stream _fileStream;

        private readonly IFile _fileToRead;

        private readonly XmlReader _reader;

        private readonly ISyncTableStore _syncTableStore;

        private readonly string _defaultSyncDefinition;

        /// <summary>
        /// Table resolved from the enclosing Table element; it is null outside a Table or when the
        /// store found no match.
        /// </summary>
        private SyncTable _syncTable;


        /// <summary>
        /// Name of the enclosing action element, copied into every row read inside it; it is null
        /// outside one.
        /// </summary>
        private string _tableAction;

        public SyncRowsReader(IFile fileToRead, ISyncTableStore syncTableStore, string defaultSyncDefinition)
        {
            _fileToRead = fileToRead;
            _syncTableStore = syncTableStore;
            _defaultSyncDefinition = defaultSyncDefinition;
            // Blocks on the asynchronous open so the stream can be passed straight to XmlReader
            // within the constructor.
            _fileStream = fileToRead.OpenStreamForReadAsync().Result;
            // With CheckCharacters off, characters outside the XML character range are read
            // instead of raising an exception.
            _reader = XmlReader.Create(_fileStream, new XmlReaderSettings { CheckCharacters = false });
        }

        #region ISyncRowsReader implementation

        public void Dispose()
        {
            // The XML reader is released before the stream it reads from.
            _reader.Dispose();
            _fileStream.Dispose();
        }

        public SyncRow ReadNext()
        {
            bool isDone = false;
            SyncRow result = null;

            // An empty file returns null without reading. Otherwise the loop stops either at a Row
            // element, returning a row, or at the end of input, returning null.
            while (_fileStream.Length > 0 && !isDone && _reader.Read())
            {
                if (_reader.IsStartElement())
                {
                    if (_reader.Name == "Table")
                    {
                        _syncTable = CreateSyncTable();
                    }
                    if (IsActionElement())
                    {
                        ChangeAction();
                    }

                    if (IsTableElement())
                    {
                        isDone = true;
                        result = CreateResult();
                    }
                }
                else
                {
                    if (IsActionElement())
                    {
                        ClearAction();
                    }
                    if (_reader.Name == "Table")
                    {
                        ClearTableName();
                    }
                }
            }

            return result;
        }

        #endregion

        #region private methods

        private SyncTable CreateSyncTable()
        {
            var schema = _reader.GetAttribute("schema");
            var name = _reader.GetAttribute("name");
            var syncDefinition = _reader.GetAttribute("syncDefinition");
            // Tries the element's own syncDefinition first, then retries with the default if
            // nothing is found. A missing attribute yields null, which the store treats as no
            // match.
            var table = _syncTableStore.GetWithCheckSequence(schema, name, syncDefinition);
            if (table == null)
            {
                table = _syncTableStore.GetWithCheckSequence(schema, name, _defaultSyncDefinition);
            }

            return table;
        }

        private bool IsActionElement()
        {
            return _reader.Name =="Inserts" || _reader.Name == "Updates"
                || _reader.Name == "Deletes" || _reader.Name == "InsertUpdates";
        }

        private bool IsTableElement()
        {
            return _reader.Name == "Row";
        }

        private SyncRow CreateResult()
        {
            IDictionary<string, ValueInfo> resultData = new Dictionary<string, ValueInfo>(StringComparer.OrdinalIgnoreCase);
            // Walks every attribute of the Row element. Because the dictionary ignores case, two
            // names differing only in case make Add throw.
            while (_reader.MoveToNextAttribute()) // Read the attributes.
            {
                // Values are stored as the raw attribute strings, and IsBynary stays false.
                resultData.Add(_reader.Name, new ValueInfo { Value = _reader.Value });
            }

            return new SyncRow
            {
                Action = _tableAction,
                SyncTable = _syncTable,
                Data = resultData
            };
        }

        private void ClearTableName()
        {
            _syncTable = null;
        }

        private void ClearAction()
        {
            this._tableAction = null;
        }

        private void ChangeAction()
        {
            this._tableAction = _reader.Name;
        }

        #endregion
    }
}

/*
 * Keeps a command's parameters in a list whose order sets the positions of unnamed parameters
 * during binding. Name lookups compare the stored ParameterName exactly and case-sensitively,
 * prefix included, so "@id" and "id" are different entries here even though binding matches both
 * to the same placeholder. Methods taking object cast it to SqliteParameter and throw
 * InvalidCastException for any other type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// The parameters of a SqliteCommand.
    /// </summary>
    public class SqliteParameterCollection : DbParameterCollection
    {
        private readonly List<SqliteParameter> _parameters = new List<SqliteParameter>();

        public override int Count
        {
            get { return _parameters.Count; }
        }

        public override object SyncRoot
        {
            get { return ((ICollection)_parameters).SyncRoot; }
        }

        public override int Add(object value)
        {
            // Duplicates are accepted; the returned index is the new entry's position at the end
            // of the list.
            _parameters.Add((SqliteParameter)value);
            return _parameters.Count - 1;
        }

        public override void AddRange(Array values)
        {
            // Each element goes through Add, so an element of another type stops the loop part way
            // and the earlier ones stay added.
            foreach (var value in values)
            {
                Add(value);
            }
        }

        public override void Clear()
        {
            _parameters.Clear();
        }

        public override bool Contains(object value)
        {
            return _parameters.Contains((SqliteParameter)value);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)_parameters).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        protected override DbParameter GetParameter(int index)
        {
            return _parameters[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            // IndexOf gives -1 for an unknown name, so the list indexer throws
            // ArgumentOutOfRangeException here, and likewise in RemoveAt and SetParameter by name.
            return _parameters[IndexOf(parameterName)];
        }

        public override int IndexOf(object value)
        {
            return _parameters.IndexOf((SqliteParameter)value);
        }

        public override int IndexOf(string parameterName)
        {
            // When names repeat, the first entry with that exact name wins; a null name matches a
            // parameter whose name is null.
            return _parameters.FindIndex(p => p.ParameterName == parameterName);
        }

        public override void Insert(int index, object value)
        {
            // Inserting shifts later entries and so changes the positions that unnamed parameters
            // bind to.
            _parameters.Insert(index, (SqliteParameter)value);
        }

        public override void Remove(object value)
        {
            _parameters.Remove((SqliteParameter)value);
        }

        public override void RemoveAt(int index)
        {
            _parameters.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            _parameters.RemoveAt(IndexOf(parameterName));
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            _parameters[index] = (SqliteParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            _parameters[IndexOf(parameterName)] = (SqliteParameter)value;
        }
    }
}

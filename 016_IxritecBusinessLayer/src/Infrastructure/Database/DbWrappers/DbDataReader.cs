/*
 * Lets a query result be walked with foreach, yielding one DbDataReaderData per row of one
 * underlying reader. Each item reads the reader's current row, so take its values before the loop
 * advances. The rows can be walked only once.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;
    using System;
    using System.Collections.Generic;

    public class DbDataReader : IEnumerable<DbDataReaderData>, IDisposable
    {
        private readonly IDbDataReader _reader;

        internal DbDataReader(IDbDataReader reader)
        {
            _reader = reader;
        }

        public IEnumerator<DbDataReaderData> GetEnumerator()
        {
            while (_reader.Read())
            {
                yield return new DbDataReaderData(_reader);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Releases the reader. For an uncached command, Database's Disposed handler then disposes
        /// the command.
        /// </summary>
        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}

/*
 * A DbDataReaderData that owns its reader: disposing the row disposes the reader that
 * ExecuteQueryTopOne leaves open.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;
    using System;

    public class DbDataReaderRow : DbDataReaderData, IDisposable
    {
        internal DbDataReaderRow(IDbDataReader reader)
            : base(reader)
        { }

        public void Dispose()
        {
            Reader.Dispose();
        }
    }
}

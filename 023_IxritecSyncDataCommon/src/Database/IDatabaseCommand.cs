/*
 * Declares a disposable database command whose text and parameters are set before it runs without
 * returning rows.
 */
using System;

namespace Ixritec.Sync.DataCommon.Database
{
    public interface IDatabaseCommand : IDisposable
    {
        string CommandText { get; set; }
        /// <summary>
        /// ParameterCount and GetParameter together allow reading the parameters by index.
        /// </summary>
        int ParameterCount { get; }

        IDatabaseCommandParameter GetParameter(int index);
        void AddParameter(IDatabaseCommandParameter parameter);
        IDatabaseCommandParameter CreateParameter(DatabaseParameter databaseParameter);

        void ExecuteNonQuery();
    }
}

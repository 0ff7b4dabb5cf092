/*
 * Wraps one open IDbConnection and runs statements on it, turning the DbParameter wrappers into
 * provider parameters. Each Execute method gets its command from PrepareCommand and runs it. On
 * failure it logs the elapsed time and the first 100 characters of the statement, then rethrows. A
 * command asked to be cached stays in _commandCache under its statement text until it fails or
 * Dispose runs. Other commands are disposed after use, or when the reader handed out is disposed.
 * ExecuteWithinTransaction counts nesting depth, so only the outermost call begins and commits.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class Database : IDisposable
    {
        private readonly IDbConnection _connection;
        private readonly string _key;
        /// <summary>
        /// When set, PrepareCommand calls this for each statement and throws if it returns false,
        /// unless the exact statement text is in _statementExceptions.
        /// </summary>
        private readonly Func<bool> _checkSingleThreadAccesFunc;
        private readonly string[] _statementExceptions;
        /// <summary>
        /// Keyed by exact statement text, so texts differing only in whitespace get separate
        /// commands. The parameters of the first call fix a cached command's parameter set.
        /// </summary>
        private readonly Dictionary<string, IDbCommand> _commandCache;
        /// <summary>
        /// Guards the cache, the access check and Dispose. Running a command happens outside the
        /// lock.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Per instance, so the nesting depth is counted per connection.
        /// </summary>
        private int _transactionDepth;

        /// <summary>
        /// Opens the connection at once, so the instance is ready after construction and Dispose
        /// must release it. A null or blank key skips the Key call.
        /// </summary>
        public Database(IDbConnection connection, string key, Func<bool> checkSingleThreadAccesFunc = null, params string[] statementExceptions)
        {
            _connection = connection;
            _key = key;
            _checkSingleThreadAccesFunc = checkSingleThreadAccesFunc;
            _statementExceptions = statementExceptions;
            _connection.Open();
            if (!string.IsNullOrWhiteSpace(key))
            {
                _connection.Key(key);
            }
            _commandCache = new Dictionary<string, IDbCommand>();
        }

        internal IDbConnection Connection { get { return _connection; } }

        internal string Key { get { return _key; } }

        /// <summary>
        /// Without the cacheCommand flag the command is not cached.
        /// </summary>
        public void ExecuteNonQuery(string statement, params DbParameter[] parameters)
        {
            ExecuteNonQuery(statement, false, parameters);
        }

        /// <summary>
        /// On failure a cached command is removed and disposed, so the next call rebuilds it. An
        /// uncached command is disposed in finally whether or not it failed.
        /// </summary>
        public void ExecuteNonQuery(string statement, bool cacheCommand, params DbParameter[] parameters)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var commandToExecute = PrepareCommand(statement, cacheCommand, parameters);
            try
            {
                commandToExecute.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                BusinessLayerStateInternal.Instance.Log(string.Format("Exception details: {0} Executed in {1} ms Statement: {2}", e, stopWatch.ElapsedMilliseconds, GetFirst100Chars(statement)));
                if (cacheCommand)
                {
                    DisposeCachedCommand(statement, commandToExecute);
                }
                throw;
            }
            finally
            {
                if (!cacheCommand)
                {
                    commandToExecute.Dispose();
                }
            }
        }

        /// <summary>
        /// Without the cacheCommand flag the command is not cached.
        /// </summary>
        public void ExecuteAsScript(string statement, params DbParameter[] parameters)
        {
            ExecuteAsScript(statement, false, parameters);
        }

        /// <summary>
        /// Splits where a line starts with a semicolon preceded only by tabs or spaces. For
        /// example, "create table T (X int)\r\n;\r\ninsert into T values (1)" runs as two commands.
        /// A semicolon at the end of a line is not a split point.
        /// </summary>
        public void ExecuteAsScript(string statement, bool cacheCommand, params DbParameter[] parameters)
        {
            if (statement.Contains(";"))
            {
                var splitDelimiter = "\r\n" + @"[\t ]*" + ";";
                var statements = Regex.Split(statement, splitDelimiter);
                foreach (var partStatement in statements)
                {
                    // Pieces that are empty after trimming are skipped, such as trailing text
                    // after the last delimiter. Every piece gets the whole parameter array, so an
                    // uncached piece adds every given parameter, even unused ones.
                    if (!string.IsNullOrEmpty(partStatement.Trim()))
                    {
                        var stopWatch = new Stopwatch();
                        stopWatch.Start();
                        var commandToExecute = PrepareCommand(partStatement, cacheCommand, parameters);
                        try
                        {
                            commandToExecute.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            // A failing piece stops the loop: later pieces are not run, and
                            // earlier pieces stay executed.
                            BusinessLayerStateInternal.Instance.Log(string.Format("Exception details: {0} Executed in {1} ms Statement: {2}", e, stopWatch.ElapsedMilliseconds, GetFirst100Chars(partStatement)));
                            if (cacheCommand)
                            {
                                DisposeCachedCommand(partStatement, commandToExecute);
                            }
                            throw;
                        }
                        finally
                        {
                            if (!cacheCommand)
                            {
                                commandToExecute.Dispose();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nested calls on one instance share the outermost transaction. Example: the outer call
        /// begins it at depth 1, and an inner call runs at depth 2 and drops to 1 without
        /// committing. The outer call then commits and drops to 0. An inner exception that
        /// propagates is logged at each level and rolled back once, by the outermost call.
        /// </summary>
        public void ExecuteWithinTransaction(Action action)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            IDbTransaction transaction = null;
            if (_transactionDepth == 0)
            {
                transaction = _connection.BeginTransaction();
            }
            _transactionDepth++;
            try
            {
                action();
                // The depth is lowered after the commit, so a commit that throws lands in the
                // catch and lowers it only there.
                if (transaction != null)
                {
                    transaction.CommitTransaction();
                }
                _transactionDepth--;
            }
            catch (Exception e)
            {
                BusinessLayerStateInternal.Instance.Log(string.Format("Exception details: {0} Executed in {1} ms", e, stopWatch.ElapsedMilliseconds));
                // The depth is lowered before the rollback, so the count stays balanced even if
                // the rollback throws.
                _transactionDepth--;
                if (transaction != null)
                {
                    transaction.RollbackTransaction();
                }
                throw;
            }
        }

        /// <summary>
        /// As above; when the action or the commit throws, onFailure runs before the exception
        /// goes on, e.g. to take back an id given to an object whose insert was rolled back.
        /// </summary>
        public void ExecuteWithinTransaction(Action action, Action onFailure)
        {
            // With nested calls of this overload, each level's onFailure runs as the exception
            // travels outward. If onFailure throws, its exception replaces the original.
            try
            {
                ExecuteWithinTransaction(action);
            }
            catch
            {
                onFailure();
                throw;
            }
        }

        /// <summary>
        /// Without the cacheCommand flag the command is not cached.
        /// </summary>
        public DbDataReader ExecuteQuery(string statement, params DbParameter[] parameters)
        {
            return ExecuteQuery(statement, false, parameters);
        }

        /// <summary>
        /// Returns an open reader that the caller must dispose. For an uncached command, the
        /// Disposed handler disposes the command with the reader. A cached command stays in the
        /// cache for reuse.
        /// </summary>
        public DbDataReader ExecuteQuery(string statement, bool cacheCommand, params DbParameter[] parameters)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var commandToExecute = PrepareCommand(statement, cacheCommand, parameters);
            IDbDataReader reader = null;
            try
            {
                reader = commandToExecute.ExecuteQuery();
                if (!cacheCommand)
                {
                    reader.Disposed += delegate { commandToExecute.Dispose(); };
                }
            }
            catch (Exception e)
            {
                BusinessLayerStateInternal.Instance.Log(string.Format("Exception details: {0} Executed in {1} ms Statement: {2}", e, stopWatch.ElapsedMilliseconds, GetFirst100Chars(statement)));
                if (cacheCommand)
                {
                    DisposeCachedCommand(statement, commandToExecute);
                }
                throw;
            }
            return new DbDataReader(reader);
        }

        /// <summary>
        /// Without the cacheCommand flag the command is not cached.
        /// </summary>
        public TValue ExecuteScalar<TValue>(string statement, params DbParameter[] parameters)
        {
            return ExecuteScalar<TValue>(statement, false, parameters);
        }

        /// <summary>
        /// Reads only the first column of the first row. A null value, or no row, gives default(TValue).
        /// </summary>
        public TValue ExecuteScalar<TValue>(string statement, bool cacheCommand, params DbParameter[] parameters)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var commandToExecute = PrepareCommand(statement, cacheCommand, parameters);
            try
            {
                using (var reader = commandToExecute.ExecuteQuery())
                {
                    if (!reader.Read())
                    {
                        return default(TValue);
                    }
                    // The reader is already on the first row here. GetFirstValue converts column
                    // 0, so a raw long 7 read as int? gives 7.
                    return new DbDataReaderRow(reader).GetFirstValue<TValue>();
                }
            }
            catch (Exception e)
            {
                BusinessLayerStateInternal.Instance.Log(string.Format("Exception details: {0} Executed in {1} ms Statement: {2}", e, stopWatch.ElapsedMilliseconds, GetFirst100Chars(statement)));
                if (cacheCommand)
                {
                    DisposeCachedCommand(statement, commandToExecute);
                }
                throw;
            }
            finally
            {
                if (!cacheCommand)
                {
                    commandToExecute.Dispose();
                }
            }
        }

        /// <summary>
        /// Without the cacheCommand flag the command is not cached.
        /// </summary>
        public DbDataReaderRow ExecuteQueryTopOne(string statement, params DbParameter[] parameters)
        {
            return ExecuteQueryTopOne(statement, false, parameters);
        }

        /// <summary>
        /// Returns the first row as a DbDataReaderRow that keeps the reader open, or null when
        /// there is no row. Disposing the returned row disposes the reader and, for an uncached
        /// command, the command too.
        /// </summary>
        public DbDataReaderRow ExecuteQueryTopOne(string statement, bool cacheCommand, params DbParameter[] parameters)
        {
            DbDataReaderRow result = null;
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var commandToExecute = PrepareCommand(statement, cacheCommand, parameters);
            IDbDataReader reader = null;
            try
            {
                reader = commandToExecute.ExecuteQuery();
                if (reader.Read())
                {
                    result = new DbDataReaderRow(reader);
                }
            }
            catch (Exception e)
            {
                BusinessLayerStateInternal.Instance.Log(string.Format("Exception details: {0} Executed in {1} ms Statement: {2}", e, stopWatch.ElapsedMilliseconds, GetFirst100Chars(statement)));
                if (cacheCommand)
                {
                    DisposeCachedCommand(statement, commandToExecute);
                }
                throw;
            }
            finally
            {
                // The handler is attached before the no-row Dispose below, so an uncached command
                // is also disposed when no row was found.
                if (reader != null)
                {
                    if (!cacheCommand)
                    {
                        reader.Disposed += delegate { commandToExecute.Dispose(); };
                    }
                    if (result == null)
                    {
                        reader.Dispose();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Asks the provider to prepare the statement without running it, and turns any exception
        /// from Prepare into false. The access check in PrepareCommand runs before the try, so its
        /// exception still reaches the caller.
        /// </summary>
        public bool CheckQuery(string statement, params DbParameter[] parameters)
        {
            var commandToExecute = PrepareCommand(statement, false, parameters);
            try
            {
                commandToExecute.Prepare();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                commandToExecute.Dispose();
            }
        }

        /// <summary>
        /// Disposes each cached command before the connection. This happens under the lock, so
        /// PrepareCommand cannot add a command meanwhile.
        /// </summary>
        public void Dispose()
        {
            lock (_syncLock)
            {
                foreach (var command in _commandCache.Values)
                {
                    command.Dispose();
                }
                _commandCache.Clear();
                _connection.Dispose();
            }
        }

        /// <summary>
        /// A cached command gets its provider parameters only when first built, from that call's
        /// DbParameters. Every later call refreshes values by name through TransferValue. Each
        /// provider parameter of the command needs a DbParameter of the same name in this call,
        /// else InvalidOperationException is thrown. Names compare exactly after DbParameter strips
        /// the leading '@'.
        /// </summary>
        private IDbCommand PrepareCommand(string statement, bool cacheCommand, DbParameter[] parameters)
        {
            IDbCommand commandToPreare;
            lock (_syncLock)
            {
                // The access check comes before any cache work, so a refused statement leaves the
                // cache unchanged.
                if ((_checkSingleThreadAccesFunc != null) && (!_statementExceptions.Contains(statement)) && (!_checkSingleThreadAccesFunc()))
                {
                    throw new Exception(string.Format("Invalid access to database. Statement: {0}", statement));
                }
                if (!_commandCache.ContainsKey(statement) & cacheCommand)
                {
                    IDbCommand newCommand = _connection.CreateCommand();
                    newCommand.CommandText = statement;
                    foreach (var parameter in parameters)
                    {
                        newCommand.Parameters.Add(parameter.Transform(newCommand.Parameters));
                    }
                    _commandCache.Add(statement, newCommand);
                }
                if (cacheCommand)
                {
                    commandToPreare = _commandCache[statement];
                }
                else
                {
                    commandToPreare = _connection.CreateCommand();
                    commandToPreare.CommandText = statement;
                    foreach (var parameter in parameters)
                    {
                        commandToPreare.Parameters.Add(parameter.Transform(commandToPreare.Parameters));
                    }
                }
                // For a newly built command this copies the same values again. For a cached
                // command it replaces the previous call's values.
                foreach (var dbParameter in commandToPreare.Parameters)
                {
                    var parameter = parameters.FirstOrDefault(x => x.Name.Equals(dbParameter.Name));
                    if (parameter == null)
                    {
                        throw new InvalidOperationException();
                    }
                    parameter.TransferValue(dbParameter);
                }
            }
            return commandToPreare;
        }

        /// <summary>
        /// The entry is removed before Dispose, so a failed command is never handed out again, even
        /// when its Dispose throws and the exception is swallowed.
        /// </summary>
        private void DisposeCachedCommand(string statement, IDbCommand commandToExecute)
        {
            lock (_syncLock)
            {
                _commandCache.Remove(statement);
                try
                {
                    commandToExecute.Dispose();
                }
                catch
                {
                    //nice try but not possible
                }
            }
        }

        /// <summary>
        /// Keeps log lines short: a 250-character statement logs its first 100 characters, and null
        /// or shorter text is returned as is.
        /// </summary>
        private string GetFirst100Chars(string statement)
        {
            if (statement == null || statement.Length <= 100)
            {
                return statement;
            }
            return statement.Substring(0, 100);
        }
    }
}

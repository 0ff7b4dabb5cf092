// Stand-in for the sync server's database: one SQLite file in the data folder (native SQLite through SQLitePCL.raw).
using System;
using System.Collections.Generic;
using System.Globalization;
using SQLitePCL;

namespace Servers
{
    internal class ServerDatabase : IDisposable
    {
        private readonly sqlite3 _db;

        static ServerDatabase()
        {
            Batteries_V2.Init();
        }

        public ServerDatabase(string path)
        {
            Check(raw.sqlite3_open(path, out _db));
        }

        public List<string> Tables()
        {
            var result = new List<string>();
            foreach (var row in Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"))
            {
                result.Add((string)row[0].Value);
            }
            return result;
        }

        public HashSet<string> Columns(string table)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in Query("SELECT name FROM pragma_table_info(@table)", new KeyValuePair<string, object>("@table", table)))
            {
                result.Add((string)row[0].Value);
            }
            return result;
        }

        public List<List<KeyValuePair<string, object>>> Query(string sql, params KeyValuePair<string, object>[] parameters)
        {
            var rows = new List<List<KeyValuePair<string, object>>>();
            sqlite3_stmt stmt;
            Check(raw.sqlite3_prepare_v2(_db, sql, out stmt));
            using (stmt)
            {
                Bind(stmt, parameters);
                int result;
                while ((result = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
                {
                    var row = new List<KeyValuePair<string, object>>();
                    for (var i = 0; i < raw.sqlite3_column_count(stmt); i++)
                    {
                        row.Add(new KeyValuePair<string, object>(raw.sqlite3_column_name(stmt, i).utf8_to_string(), Value(stmt, i)));
                    }
                    rows.Add(row);
                }
                if (result != raw.SQLITE_DONE)
                {
                    Check(result);
                }
            }
            return rows;
        }

        public void Execute(string sql, params KeyValuePair<string, object>[] parameters)
        {
            Query(sql, parameters);
        }

        public void Dispose()
        {
            _db.Dispose();
        }

        private static object Value(sqlite3_stmt stmt, int index)
        {
            switch (raw.sqlite3_column_type(stmt, index))
            {
                case raw.SQLITE_INTEGER:
                    return raw.sqlite3_column_int64(stmt, index);
                case raw.SQLITE_FLOAT:
                    return raw.sqlite3_column_double(stmt, index);
                case raw.SQLITE_TEXT:
                    return raw.sqlite3_column_text(stmt, index).utf8_to_string();
                case raw.SQLITE_BLOB:
                    return raw.sqlite3_column_blob(stmt, index).ToArray();
                default:
                    return null;
            }
        }

        private void Bind(sqlite3_stmt stmt, KeyValuePair<string, object>[] parameters)
        {
            foreach (var parameter in parameters)
            {
                var index = raw.sqlite3_bind_parameter_index(stmt, parameter.Key);
                if (parameter.Value == null)
                {
                    raw.sqlite3_bind_null(stmt, index);
                }
                else if (parameter.Value is byte[])
                {
                    raw.sqlite3_bind_blob(stmt, index, (byte[])parameter.Value);
                }
                else
                {
                    raw.sqlite3_bind_text(stmt, index, Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
                }
            }
        }

        private void Check(int result)
        {
            if (result != raw.SQLITE_OK)
            {
                throw new InvalidOperationException(raw.sqlite3_errmsg(_db).utf8_to_string());
            }
        }
    }
}

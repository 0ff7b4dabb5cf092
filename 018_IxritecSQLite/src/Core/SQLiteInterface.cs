/*
 * Wraps the SQLitePCL.raw calls in an API based on pointers. Opening a database, preparing a
 * statement or starting a backup stores the raw handle object in a dictionary under its native
 * pointer, and every later call looks the handle up by that pointer. A handle stays registered
 * until Close, Finalize or BackupFinish removes it.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using SQLitePCL;

namespace Ixritec.SQLite.Core
{
	/// <summary>
	/// The native SQLite calls (SQLite3 Multiple Ciphers through SQLitePCL.raw, so key and rekey encrypt).
	/// Handles are passed around as pointers; the raw handle objects are kept here by pointer.
	/// </summary>
	public static class SQLiteInterface
	{
		/// <summary>
		/// Matches SQLite's SQLITE_TRANSIENT value of -1.
		/// </summary>
		public static readonly IntPtr TransientDestructor = new IntPtr(-1);

		private static readonly ConcurrentDictionary<IntPtr, sqlite3> Databases = new ConcurrentDictionary<IntPtr, sqlite3>();
		private static readonly ConcurrentDictionary<IntPtr, sqlite3_stmt> Statements = new ConcurrentDictionary<IntPtr, sqlite3_stmt>();
		private static readonly ConcurrentDictionary<IntPtr, sqlite3_backup> Backups = new ConcurrentDictionary<IntPtr, sqlite3_backup>();

		/// <summary>
		/// Runs once, before any member is used, and sets up the native SQLite provider that the
		/// raw calls go through.
		/// </summary>
		static SQLiteInterface()
		{
			Batteries_V2.Init();
		}

		public static SQLiteMessage Open(string filename, out IntPtr db, int flags, IntPtr zvfs)
		{
			sqlite3 handle;
			var r = raw.sqlite3_open_v2(filename, out handle, flags, null);
			// Android's SQLite reads double-quoted string literals as strings; the app's SQL relies on it.
			raw.sqlite3_db_config(handle, 1013 /* SQLITE_DBCONFIG_DQS_DML */, 1, out _);
			db = handle.DangerousGetHandle();
			// The database is registered whatever the open result is, so Close can still find it.
			Databases[db] = handle;
			return (SQLiteMessage)r;
		}

		public static SQLiteMessage Close(IntPtr db)
		{
			sqlite3 handle;
			// An unknown pointer, such as one already closed, counts as success, so closing twice
			// is harmless.
			if (!Databases.TryGetValue(db, out handle))
			{
				return SQLiteMessage.OK;
			}
			var r = (SQLiteMessage)raw.sqlite3_close(handle);
			// Only a successful close unregisters the handle. On Busy, for example while
			// statements are still unfinalized, the pointer stays usable for another Close.
			if (r == SQLiteMessage.OK)
			{
				Databases.TryRemove(db, out handle);
			}
			return r;
		}

		public static SQLiteMessage Key(IntPtr db, string dbName, string key, int keyLength)
		{
			// Databases[db] throws KeyNotFoundException for a pointer that is not registered here.
			return (SQLiteMessage)raw.sqlite3_key_v2(Databases[db], utf8z.FromString(dbName), KeyBytes(key, keyLength));
		}

		public static SQLiteMessage Rekey(IntPtr db, string dbName, string key, int keyLength)
		{
			return (SQLiteMessage)raw.sqlite3_rekey_v2(Databases[db], utf8z.FromString(dbName), KeyBytes(key, keyLength));
		}

		private static byte[] KeyBytes(string key, int keyLength)
		{
			// A negative length takes the whole key.
			var bytes = key == null ? new byte[0] : Encoding.UTF8.GetBytes(key);
			// keyLength counts UTF-8 bytes and can only shorten the key. For key "abcdef", a
			// length of 3 gives 3 bytes, while 10 or -1 give all 6. A null key gives an empty
			// array.
			if (keyLength >= 0 && keyLength < bytes.Length)
			{
				Array.Resize(ref bytes, keyLength);
			}
			return bytes;
		}

		public static void Interrupt(IntPtr db)
		{
			raw.sqlite3_interrupt(Databases[db]);
		}

		public static string GetErrmsg(IntPtr db)
		{
			sqlite3 handle;
			return Databases.TryGetValue(db, out handle) ? raw.sqlite3_errmsg(handle).utf8_to_string() : null;
		}

		public static IntPtr Prepare2(IntPtr db, string query)
		{
			sqlite3_stmt stmt;
			var r = (SQLiteMessage)raw.sqlite3_prepare_v2(Databases[db], query, out stmt);
			if (r != SQLiteMessage.OK)
			{
				// The message is read right after the failed call, while it still describes this
				// error.
				throw new SQLiteException(r, GetErrmsg(db));
			}
			var ptr = stmt.DangerousGetHandle();
			Statements[ptr] = stmt;
			return ptr;
		}

		public static SQLiteMessage Step(IntPtr stmt)
		{
			return (SQLiteMessage)raw.sqlite3_step(Statements[stmt]);
		}

		public static SQLiteMessage Reset(IntPtr stmt)
		{
			return (SQLiteMessage)raw.sqlite3_reset(Statements[stmt]);
		}

		public static SQLiteMessage Finalize(IntPtr stmt)
		{
			sqlite3_stmt handle;
			// The handle is removed before finalizing, so a second Finalize on the same pointer
			// returns OK without a native call.
			if (!Statements.TryRemove(stmt, out handle))
			{
				return SQLiteMessage.OK;
			}
			return (SQLiteMessage)raw.sqlite3_finalize(handle);
		}

		public static int BindParameterIndex(IntPtr stmt, string name)
		{
			return raw.sqlite3_bind_parameter_index(Statements[stmt], name);
		}

		public static SQLiteMessage BindNull(IntPtr stmt, int index)
		{
			return (SQLiteMessage)raw.sqlite3_bind_null(Statements[stmt], index);
		}

		public static SQLiteMessage BindInt(IntPtr stmt, int index, int val)
		{
			return (SQLiteMessage)raw.sqlite3_bind_int(Statements[stmt], index, val);
		}

		public static SQLiteMessage BindInt64(IntPtr stmt, int index, long val)
		{
			return (SQLiteMessage)raw.sqlite3_bind_int64(Statements[stmt], index, val);
		}

		public static SQLiteMessage BindDouble(IntPtr stmt, int index, double val)
		{
			return (SQLiteMessage)raw.sqlite3_bind_double(Statements[stmt], index, val);
		}

		/// <summary>
		/// n counts characters, not bytes: for "hello" and n 3 the text "hel" is bound, and a
		/// negative n binds the whole string.
		/// </summary>
		public static SQLiteMessage BindText(IntPtr stmt, int index, string val, int n, IntPtr free)
		{
			// The raw layer always lets SQLite copy the text (transient).
			return (SQLiteMessage)raw.sqlite3_bind_text(Statements[stmt], index, n < 0 ? val : val.Substring(0, n));
		}

		/// <summary>
		/// Binds the first n bytes of val. If n exceeds val.Length, the span constructor throws.
		/// </summary>
		public static SQLiteMessage BindBlob(IntPtr stmt, int index, byte[] val, int n, IntPtr free)
		{
			return (SQLiteMessage)raw.sqlite3_bind_blob(Statements[stmt], index, new ReadOnlySpan<byte>(val, 0, n));
		}

		public static int ColumnCount(IntPtr stmt)
		{
			return raw.sqlite3_column_count(Statements[stmt]);
		}

		public static string ColumnName16(IntPtr stmt, int index)
		{
			return raw.sqlite3_column_name(Statements[stmt], index).utf8_to_string();
		}

		public static SQLiteColumnType ColumnType(IntPtr stmt, int index)
		{
			// The raw storage class codes map one to one onto SQLiteColumnType, from 1 for Integer
			// to 5 for Null.
			return (SQLiteColumnType)raw.sqlite3_column_type(Statements[stmt], index);
		}

		public static int ColumnInt(IntPtr stmt, int index)
		{
			return raw.sqlite3_column_int(Statements[stmt], index);
		}

		public static long ColumnInt64(IntPtr stmt, int index)
		{
			return raw.sqlite3_column_int64(Statements[stmt], index);
		}

		public static double ColumnDouble(IntPtr stmt, int index)
		{
			return raw.sqlite3_column_double(Statements[stmt], index);
		}

		public static string ColumnString(IntPtr stmt, int index)
		{
			return raw.sqlite3_column_text(Statements[stmt], index).utf8_to_string();
		}

		public static byte[] ColumnByteArray(IntPtr stmt, int index)
		{
			// ToArray copies the blob into a new managed array, so the result stays valid after
			// the next Step.
			return raw.sqlite3_column_blob(Statements[stmt], index).ToArray();
		}

		public static IntPtr BackupInit(IntPtr destDb, string destName, IntPtr srcDb, string srcName)
		{
			var backup = raw.sqlite3_backup_init(Databases[destDb], destName, Databases[srcDb], srcName);
			var ptr = backup.DangerousGetHandle();
			Backups[ptr] = backup;
			return ptr;
		}

		public static SQLiteMessage BackupStep(IntPtr backup, int numPages)
		{
			// A negative numPages copies all remaining pages in one step, and Done signals that
			// the copy is complete.
			return (SQLiteMessage)raw.sqlite3_backup_step(Backups[backup], numPages);
		}

		public static SQLiteMessage BackupFinish(IntPtr backup)
		{
			sqlite3_backup handle;
			// The handle is unregistered before it is finished, so the pointer cannot reach it
			// afterwards.
			Backups.TryRemove(backup, out handle);
			return (SQLiteMessage)raw.sqlite3_backup_finish(handle);
		}
	}
}

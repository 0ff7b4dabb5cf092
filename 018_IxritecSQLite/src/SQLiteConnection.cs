using System;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite
{
	/// <summary>
	/// Connection class
	/// </summary>
	public partial class SQLiteConnection:IDisposable
	{	
		/// <summary>
		/// The flags combine read-write, create-if-missing and full-mutex multithreading for the
		/// native open call.
		/// </summary>
		private const int OpenReadWriteCreateOptionWithMultithreading=0x00010000 | 0x00000002 | 0x00000004;
		/// <summary>
		/// A page count of -1 tells the native backup step to copy every remaining page in one
		/// call.
		/// </summary>
		private const int CopyAllPagesParameter = -1;
		internal IntPtr Handle { get; set; }
		protected Object StoreDateTimeAsTicks { get; set; }
		protected string ConnectionString { get; set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteConnection"/> class.
		/// </summary>
		/// <param name="connectionString">Connection string for the database</param>
		/// <param name="tempFolderPath">Path to iOS temp folder</param>
		public SQLiteConnection (string connectionString, string tempFolderPath)
		{
			ConnectionString = connectionString;
			PlatformSpecificSetup(connectionString, tempFolderPath);	
		}

        partial void PlatformSpecificSetup(string connectionString, string tempFolderPath);

		/// <summary>
		/// Open the database
		/// </summary>
		public void Open ()
		{
			IntPtr handle;
			var r = SQLiteInterface.Open(ConnectionString, out handle, OpenReadWriteCreateOptionWithMultithreading, IntPtr.Zero);
            // The handle is stored before the result check, so a failed open still leaves the
            // returned handle on the connection.
            Handle = handle;
            if (r != SQLiteMessage.OK)
            {
                throw new SQLiteException(r, String.Format("Could not open database file: {0} ({1})", ConnectionString, r));
            }
		}


		/// <summary>
		/// Begins a transaction.
		/// </summary>
		public SQLiteTransaction BeginTransaction()
		{
			// The BEGIN command only works if the transaction stack is empty, 
			//    or in other words if there are no pending transactions. 
			// If the transaction stack is not empty when the BEGIN command is invoked, 
			//    then the command fails with an error.
			SQLiteTransaction transaction = new SQLiteTransaction(this);
			// The transaction object is built first; if BEGIN throws, the caller never receives
			// it.
			SQLiteTransaction.BeginTransaction(this);
            return transaction;
		}

		/// <summary>
		/// Creates the command.
		/// </summary>
		public SQLiteCommand CreateCommand()
		{
			return new SQLiteCommand(this);
		}
		
		/// <summary>
		/// Backup the specified connection, destinationName, sourceName and numberOfPages.
		/// </summary>
		/// <param name="connection">Connection</param>
		/// <param name="destinationName">Destination name</param>
		/// <param name="sourceName">Source name</param>
		/// <param name="numberOfPages">Number of pages</param>
		public void Backup (SQLiteConnection connection, string destinationName,string sourceName,int numberOfPages)
		{
            // This connection is the source and the given connection the destination;
            // numberOfPages is not used, all pages are copied at once.
            var handle = SQLiteInterface.BackupInit(connection.Handle, destinationName, Handle, sourceName);
			if (handle == IntPtr.Zero)
			{
				throw new InvalidOperationException(String.Format("Could not start backup to: {0}", destinationName));
			}
			// The step result is not checked here; the finish call reports any error raised by the
			// step.
			SQLiteInterface.BackupStep(handle, CopyAllPagesParameter);
			var result = SQLiteInterface.BackupFinish(handle);
			if (result != SQLiteMessage.OK)
			{
				throw new SQLiteException(result, String.Format("Could not backup database: {0} ({1})", ConnectionString, result));
			}
		}
		
		/// <summary>
		/// Interrupt the database.
		/// </summary>
		public void Interrupt()
		{
			SQLiteInterface.Interrupt(Handle);
		}

		/// <summary>
		/// Close, release bindings
		/// </summary>
		public void Dispose ()
		{
			// Any failure to close is reported as a SQLiteException carrying the native result
			// code.
			var result = SQLiteInterface.Close(Handle);
			if (result != SQLiteMessage.OK)
			{
				throw new SQLiteException(result, String.Format("Could not close database path: {0} ({1})",ConnectionString,result));
			}
		}
		
		/// <summary>
		/// Activate encryption for SQLite connection
		/// <seealso href="http://www.sqlite.org/see/artifact/557"/>
		/// </summary>
		/// <param name="key">Key for encryption.</param>
		public void Key(string key)
		{
            SQLiteInterface.Key(Handle, null, key, CopyAllPagesParameter);

		}
		
		/// <summary>
		/// Change encyption key. Using an existing encrypted database, this
		/// function changes the encryption key for the database.
		/// 
		/// For this function to work, the database must have already been
		/// activated for encryption using {@link #key(string)}.
		/// </summary>
		/// <param name="key">New encryption key.</param>
		public void Rekey(string key)
		{
			// Blank or whitespace keys become null before being passed to the native rekey call.
			if (string.IsNullOrWhiteSpace(key))
			{
				key = null;
			}
            SQLiteInterface.Rekey(Handle, null, key, CopyAllPagesParameter);
			
		}
		
	}
}

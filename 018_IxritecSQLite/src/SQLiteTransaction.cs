namespace Ixritec.SQLite
{
	/// <summary>
	/// SqlLiteTransaktion
	/// </summary>
	public class SQLiteTransaction
	{	
		/// <summary>
		/// IMMEDIATE takes the write lock at BEGIN, so a busy database fails here instead of at the
		/// first write.
		/// </summary>
		private const string BeginTransactionCommand="BEGIN IMMEDIATE TRANSACTION";
		private const string CommitTransactionCommand="COMMIT TRANSACTION";
		private const string RollbackTransactionCommand="ROLLBACK TRANSACTION";
        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteTransaction"/> class.
        /// </summary>
		public SQLiteTransaction(SQLiteConnection sqLiteConnection)
		{
			SqLiteConnection = sqLiteConnection;
		}

        /// <summary>
        /// Gets the internal <see cref="SQLiteConnection"/> used to create the transaction. 
        /// </summary>
        /// <value>The SQLite connection.</value>
        public SQLiteConnection SqLiteConnection { get; private set; }

        /// <summary>
        /// Commits the transaction.
        /// </summary>
        public void CommitTransaction()
        {
            // Commit and rollback run as separate commands on the same connection that began the
            // transaction.
            CommitTransaction(SqLiteConnection);
        }

        /// <summary>
        /// Rollback the transaction.
        /// </summary>
        public void RollbackTransaction()
        {
            RollbackTransaction(SqLiteConnection);
        }

		/// <summary>
        /// Executes the "begin transaction" SQLite command.
        /// </summary>
		internal static void BeginTransaction(SQLiteConnection connection)
		{
            ExecuteNonQuery(connection, BeginTransactionCommand);
		}

		/// <summary>
        /// Execututes the "commit transaction" SQLite command.
		/// </summary>
		internal static void CommitTransaction(SQLiteConnection connection)
		{
            ExecuteNonQuery(connection, CommitTransactionCommand);
		}
		
		/// <summary>
		/// Executes the "rollback transaction" SQLite command.
		/// </summary>
		internal static void RollbackTransaction(SQLiteConnection connection)
		{
            ExecuteNonQuery(connection, RollbackTransactionCommand);
		}
		
		/// <summary>
		/// Each statement gets its own command, disposed straight after running.
		/// </summary>
		private static void ExecuteNonQuery (SQLiteConnection connection, string nonQueryStatement)
		{
			using (var command = new SQLiteCommand(connection))
			{
                command.CommandText = nonQueryStatement;
                command.ExecuteNonQuery();
			}
		}
	}
}

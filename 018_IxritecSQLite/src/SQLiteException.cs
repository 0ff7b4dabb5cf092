using System;
using System.Linq;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite
{
	/// <summary>
	/// All Errors returning from the controller will be handled for this exception.
	/// </summary>
	public class SQLiteException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteException"/> class.
		/// </summary>
		/// <param name="r">Result of database operation.</param>
		/// <param name="message">Message.</param>
		public SQLiteException (SQLiteMessage r,string message) : base(message)
		{
			// Keeps the native result code so callers can tell error kinds apart without parsing
			// the message.
			Result = r;
		}

        /// <summary>
        /// Gets the result code
        /// </summary>
        public SQLiteMessage Result {get;private set;}
	}
}

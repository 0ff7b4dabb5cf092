using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite
{
	/// <summary>
	/// Liest Daten, die aus einer Datenbank erstellt wurden zurück.
	/// </summary>
	public class SQLiteDataReader:IDisposable
	{
		private readonly IntPtr _db;
		private readonly IntPtr _stmt;
		private readonly string[] _columnNames;
		
		/// <summary>
		/// Maps each column name to its index for the string indexer; an unknown name throws
		/// KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<string, int> _colmnNamesToIndexes;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteDataReader"/> class.
		/// </summary>
		/// <param name="db">Datenbank</param>
		/// <param name="stmt">Comando</param>
		/// <param name="colmnNamesToIndexes">Indexierte Tabellenspalten</param>
		/// <param name="columnNames">Namen der Tabellenspalten</param>
		public SQLiteDataReader (IntPtr db, IntPtr stmt,string[] columnNames, Dictionary<string, int>colmnNamesToIndexes)
		{
			_db = db;
			_stmt = stmt;
			_columnNames = columnNames;
			_colmnNamesToIndexes = colmnNamesToIndexes;
		}

		/// <summary>
		/// Anzahl der Tabellenspalten
		/// </summary>
        /// <value>The fileds count.</value>
		public int FiledCount
		{
			get
			{
				return _columnNames.Count();
			}
		}
	
		/// <summary>
		/// Gets the <see cref="SQLiteDataReader"/> with the specified index of a column.
		/// </summary>
		/// <param name="columnIndex">Feld Index.</param>
		public object this[int columnIndex]
		{
			get
			{
				// The native storage class of the current row decides the boxed CLR type; a Null
				// column returns null.
				var type = SQLiteInterface.ColumnType(_stmt, columnIndex);
				object toReturn = null;
				if (type==SQLiteColumnType.Blob)
				{
					toReturn = SQLiteInterface.ColumnByteArray(_stmt,columnIndex);
				}
				else if (type==SQLiteColumnType.Double)
				{
					toReturn = SQLiteInterface.ColumnDouble(_stmt, columnIndex);
				}
				else if (type==SQLiteColumnType.Integer)
				{
					var toFormatInt = SQLiteInterface.ColumnInt64(_stmt, columnIndex);
					// Integers within Int32 range are boxed as int, others as long. For example 5
					// comes back as int, 3000000000 as long.
					if (toFormatInt > int.MaxValue || toFormatInt < int.MinValue)
					{
						toReturn = toFormatInt;
					}
					else
					{
						toReturn = (int)toFormatInt;
					}
				}
				else if (type == SQLiteColumnType.Text)
				{
					toReturn = SQLiteInterface.ColumnString(_stmt, columnIndex);
				}
				return toReturn;
			}
		}
		
		/// <summary>
		/// Gets the <see cref="SQLiteDataReader"/> with the specified name of a column.
		/// </summary>
		/// <param name="columnName">Name of a column.</param>
		public object this[string columnName]
		{
			get
			{
				// The same column lookup is repeated for each native call, so the name must exist
				// in the map.
				var type = SQLiteInterface.ColumnType(_stmt, _colmnNamesToIndexes [columnName]);
				object toReturn = null;
				if (type==SQLiteColumnType.Blob)
				{
					toReturn = SQLiteInterface.ColumnByteArray(_stmt, _colmnNamesToIndexes [columnName]);
				}
				else if (type == SQLiteColumnType.Double)
				{
					toReturn = SQLiteInterface.ColumnDouble(_stmt, _colmnNamesToIndexes [columnName]);
				} 
				else if (type ==SQLiteColumnType.Integer)
				{
					var toFormatInt = SQLiteInterface.ColumnInt64(_stmt, _colmnNamesToIndexes [columnName]);
					if (toFormatInt > int.MaxValue || toFormatInt < int.MinValue)
					{
						toReturn = toFormatInt;
					}
					else
					{
						toReturn = (int)toFormatInt;
					}
				}
				else if (type ==SQLiteColumnType.Text)
				{
					toReturn = SQLiteInterface.ColumnString(_stmt, _colmnNamesToIndexes [columnName]);
				}
				return toReturn;
			}
		}
		
		/// <summary>
		/// Read the next Table Dataset
		/// </summary>
		/// <returns><c>True</c>, if  datasets rows were found, <c>false</c> otherwise.</returns>
		public bool Read()
		{
            // Any result other than a row, including done or an error code, ends reading with
            // false.
            return SQLiteInterface.Step(_stmt) == SQLiteMessage.Row;
		}
		
		/// <summary>
		/// Gets the name of the field with the specified index.
		/// </summary>
		/// <param name="index">Index of the column.</param>
		public string GetName (int index)
		{
			return _columnNames[index];
		}
		
		/// <summary>
		/// Gets the text at the specified index.
		/// </summary>
		/// <param name="index">Index of the column.</param>
		public string GetText (int index)
		{
			// No null check is made here, unlike the nullable getters below.
			return SQLiteInterface.ColumnString (_stmt, index);
		}
		
		/// <summary>
		/// Gets the int at the specified index.
		/// </summary>
		/// <returns>The int.</returns>
		/// <param name="index">Index of the column.</param>
		public int?GetInt (int index)
		{
			int?toReturn=null;
			// A SQL NULL yields null instead of the zero the native getter would return.
			if (SQLiteInterface.ColumnType (_stmt, index)!=SQLiteColumnType.Null)
			{
				toReturn = SQLiteInterface.ColumnInt (_stmt, index);
			}
			return toReturn;
		}
		
		/// <summary>
		/// Gets the double at the specified index.
		/// </summary>
		/// <param name="index">Index of the column.</param>
		public double?GetDouble (int index)
		{
			double?toReturn=null;
			if (SQLiteInterface.ColumnType (_stmt, index)!=SQLiteColumnType.Null)
			{
				toReturn = SQLiteInterface.ColumnDouble (_stmt, index);
			}
			return toReturn;
		}
		
		/// <summary>
		/// Gets the BLOB at the specified index.
		/// </summary>
		/// <param name="index">Index of the column.</param>
		public byte[] GetBlob (int index)
		{
			byte[] toReturn=null;
			if (SQLiteInterface.ColumnType (_stmt, index)!=SQLiteColumnType.Null)
			{
				toReturn = SQLiteInterface.ColumnByteArray (_stmt, index);
			}
			return toReturn;
		}
		
		/// <summary>
		/// Release all resources
		/// </summary>
		public void Dispose ()
		{
			// Resets the statement so it can run again; a failing reset throws with the database's
			// error text.
			var toReturn = SQLiteInterface.Reset (_stmt);
			if (toReturn != SQLiteMessage.OK)
			{
				throw new SQLiteException(toReturn, SQLiteInterface.GetErrmsg (_db));
			}
		}

	}
}

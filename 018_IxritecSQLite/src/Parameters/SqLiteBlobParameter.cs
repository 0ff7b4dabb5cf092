using System;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite.Parameters
{
	/// <summary>
	///Parameter for BLOB types
	/// </summary>
	public class SQLiteBlobParameter : SQLiteParameter
	{
	    private byte[] _value;

		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteBlobParameter"/> class.
		/// </summary>
		/// <param name='name'>
		/// Name.
		/// </param>
		public SQLiteBlobParameter (string name,byte[]value) : base(name)
		{
		    Value = value;
		}

        /// <summary>
		/// Gets or sets BLOB value.
		/// </summary>
        /// <value>The value.</value>
		public byte[] Value
		{
			get
            {
                return _value;
            }
			set
			{	
				// Compares array references only, so changing bytes inside the same array does not
				// trigger a rebind.
				if(_value != value)
				{
					RequiresRebind = true;
					_value = value;
				}
			}
            
		}

        /// <summary>
        /// Gets the type of the column.
        /// </summary>
        /// <value>The type.</value>
        public override SQLiteColumnType Type
        {
            get { return SQLiteColumnType.Blob; }
        }

        /// <summary>
        /// Binds value
        /// </summary>
        /// <param name="stmt">Database expression</param>
        /// <param name="index">Index.</param>
        /// <param name="db">Db.</param>
        internal override void Bind (IntPtr db,IntPtr stmt,int index)
		{		
			// Binding is skipped until a value changes or while the parameter has no statement
			// index, which is 0.
			if (RequiresRebind && SQLiteIndex!=0)
			{	
				RequiresRebind = false;
				SQLiteMessage r;
				if(_value==null)
				{
					r = SQLiteInterface.BindNull(stmt,index);
				}
				else
				{
					// The transient destructor has SQLite copy the bytes, so the array may change
					// after binding.
					r = SQLiteInterface.BindBlob(stmt, index, _value, _value.Length, SQLiteInterface.TransientDestructor);
				}
				
				if (r != SQLiteMessage.OK)
				{
					throw new SQLiteException(r, SQLiteInterface.GetErrmsg(db));
				}
			}
		}		
	}
}

using System;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite.Parameters
{
	/// <summary>
	/// Parameter for int64 types
	/// </summary>
	public class SQLiteInt64Parameter : SQLiteParameter
	{
		private long? _value = null;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteInt64Parameter"/> class.
		/// </summary>
		/// <param name='name'>
		/// Name.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public SQLiteInt64Parameter (string name, long? value) : base(name)
		{
		    Value = value;
		}

        /// <summary>
        /// Gets or sets int64 value
        /// </summary>
        /// <value>The value.</value>
		public long? Value
		{
			get
            {
                return _value;
            }
			set
			{	
                // Setting the same value, including null to null, leaves the parameter unflagged.
                if (_value != value)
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
            get { return SQLiteColumnType.Integer; }
        }

        /// <summary>
        /// Binds value
        /// </summary>
        /// <param name="stmt">Database expression</param>
        /// <param name="index">Index.</param>
        /// <param name="db">Db.</param>
        internal override void Bind (IntPtr db,IntPtr stmt,int index)
		{		
			// Skipped unless the value changed and the parameter has a nonzero statement index.
			if (RequiresRebind && SQLiteIndex!=0)
			{
				// Cleared before the native call, so if binding throws the value is not rebound
				// later.
				RequiresRebind = false;
				SQLiteMessage r;
				{
					if(!_value.HasValue)
					{
						r = SQLiteInterface.BindNull(stmt,index);
					}
					else
					{
						r = SQLiteInterface.BindInt64(stmt, index, _value.Value);
					}

					if (r != SQLiteMessage.OK)
					{
						throw new SQLiteException(r, SQLiteInterface.GetErrmsg(db));
					}
				}
			}
		}
	}
}

using System;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite.Parameters
{
	/// <summary>
	/// Parameter für int32 Typen
	/// </summary>
	public class SQLiteIntParameter:SQLiteParameter
	{
		private int? _value = null;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteIntParameter"/> class.
		/// </summary>
		/// <param name='name'>
		/// Name.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public SQLiteIntParameter (string name, int? value) : base(name)
		{
            Value = value;
		}

        /// <summary>
        /// Gets or sets int32 value
        /// </summary>
        /// <value>The value.</value>
		public int? Value
		{
			get
			{
                return _value;
            }
			set
			{	
                // Equal values, including two nulls, leave RequiresRebind unchanged.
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
				// Cleared first; after a failed bind the value will not be bound again unless it
				// changes.
				RequiresRebind = false;
				SQLiteMessage r;
				{
					if(!_value.HasValue)
					{
						r = SQLiteInterface.BindNull(stmt,index);
					}
					else
					{
						r = SQLiteInterface.BindInt(stmt, index, _value.Value);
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

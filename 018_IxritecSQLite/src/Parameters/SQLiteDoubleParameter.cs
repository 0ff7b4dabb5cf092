using System;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite.Parameters
{
	/// <summary>
	/// Parameter for Double Types
	/// </summary>
	public class SQLiteDoubleParameter : SQLiteParameter
	{
		private double? _value = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteDoubleParameter"/> class.
		/// </summary>
		/// <param name='name'>
		/// Name.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public SQLiteDoubleParameter (string name, double?value) : base(name)
		{
            Value = value;

		}

        /// <summary>
		/// Gets or sets double value
		/// </summary>
        /// <value>The value.</value>
		public double? Value
		{
			get
			{
                return _value;
            }
			set
			{	
                // A rebind is flagged only when the value actually changes, letting reused
                // commands skip redundant binds.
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
            get { return SQLiteColumnType.Double; }
        }

		/// <summary>
        /// Binds value
		/// </summary>
  /// <param name="stmt">Database expression</param>
        /// <param name="index">Index.</param>
		/// <param name="db">Db.</param>
        internal override void Bind(IntPtr db, IntPtr stmt, int index)
		{		
			// Binding happens only for a changed value and a parameter with a nonzero statement
			// index.
			if (RequiresRebind && SQLiteIndex!=0)
			{
                // The flag is cleared before binding, so a failed bind is not retried on the next
                // call.
                RequiresRebind = false;
				SQLiteMessage r;
				{
					if(!_value.HasValue)
					{
						r = SQLiteInterface.BindNull(stmt,index);
					}
					else
					{
						r = SQLiteInterface.BindDouble(stmt, index, _value.Value);
					}

					if (r != SQLiteMessage.OK)
					{
						throw new SQLiteException(r,SQLiteInterface.GetErrmsg(db));
					}
				}
			}
		}
	}
}

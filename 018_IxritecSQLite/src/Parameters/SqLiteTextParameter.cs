using System;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite.Parameters
{
	/// <summary>
	/// Parameter für Textfelder
	/// </summary>
	public class SQLiteTextParameter : SQLiteParameter
	{
		private string _value;

		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteTextParameter"/> class.
		/// </summary>
		/// <param name='name'>
		/// Name.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public SQLiteTextParameter (string name, string value) : base(name)
		{
		    Value = value;
		}

        /// <summary>
        /// Gets or sets text value
        /// </summary>
        /// <value>The value.</value>
		public string Value
		{
			get
            {
                return _value;
            }
			set
			{	
                // String comparison is by value, so assigning equal text does not trigger a
                // rebind.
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
            get { return SQLiteColumnType.Text; }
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
				RequiresRebind = false;
				SQLiteMessage r;
				if(_value==null)
				{
					r = SQLiteInterface.BindNull(stmt,index);
				}
				else
				{
					// Length -1 lets SQLite read up to the terminator; the transient destructor
					// makes it copy the text.
					r = SQLiteInterface.BindText(stmt, index, _value, -1, SQLiteInterface.TransientDestructor);
				}
				
				if (r != SQLiteMessage.OK)
				{
					throw new SQLiteException(r, SQLiteInterface.GetErrmsg(db));
				}
			}
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;


namespace Ixritec.SQLite.Parameters
{
	/// <summary>
	/// Parametersammlung
	/// </summary>
    public class SQLiteParameterCollection : IEnumerable<SQLiteParameter>
    {
        /// <summary>
        /// Small starting capacity since commands usually hold few parameters.
        /// </summary>
        private const int InitialListCapacity = 5;
        private readonly SQLiteCommand _command;
        private readonly List<SQLiteParameter> _parameters;
        private readonly Dictionary<string,SQLiteParameter> _parameterNames;

	    /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteParameterCollection"/> class.
        /// </summary>
        public SQLiteParameterCollection(SQLiteCommand command)
		{
			_command = command;
			_parameters = new List<SQLiteParameter>(InitialListCapacity);
			_parameterNames = new Dictionary<string, SQLiteParameter>();
		}

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return _parameters.Count; }
        }

        /// <summary>
        /// Gets the <see cref="SQLiteParameter"/> at the specified index.
        /// </summary>
        /// <param name="index">Index.</param>
        public SQLiteParameter this[int index]
        {
            get { return _parameters[index]; }
        }

        /// <summary>
        /// Gets the <see cref="SQLiteParameter"/> with the specified parameterName.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        public SQLiteParameter this[string parameterName]
        {
            get { return _parameterNames[parameterName];}
        }

        /// <summary>
        /// Add the specified parameter.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        public void Add(SQLiteParameter parameter)
        {
            // Parameters cannot be added after the command is prepared.
            if (_command.IsPrepared)
            {
                throw new InvalidOperationException();
            }
            _parameters.Add(parameter);
            // Names must be unique; a duplicate throws from the dictionary after the list already
            // holds the parameter.
            if (parameter.Name != null)
            {
                _parameterNames.Add(parameter.Name, parameter);
            }
        }

        /// <summary>
        /// Remove the specified parameter.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        public void Remove(SQLiteParameter parameter)
        {
            // Removing an unknown parameter does nothing; unlike Add, this is allowed after
            // preparing.
            _parameters.Remove(parameter);
            _parameterNames.Remove(parameter.Name);
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<SQLiteParameter> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}

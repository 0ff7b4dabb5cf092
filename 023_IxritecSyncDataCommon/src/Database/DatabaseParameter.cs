/*
 * Holds a named value to bind to a database command, plus a flag marking the value as binary.
 */
namespace Ixritec.Sync.DataCommon.Database
{
    public struct DatabaseParameter
    {
        /// <summary>
        /// Calling this() zero-initializes the struct before the auto-properties are assigned.
        /// </summary>
        public DatabaseParameter(string name, object value, bool isBinary = false) : this()
        {
            IsBinary = isBinary;
            Name = name;
            Value = value;
        }

        public bool IsBinary { get; private set; }
        public string Name { get; private set; }
        public object Value { get; private set; }
    }
}

/*
 * Immutable name/value pair, with an optional expression, that the printing code hands to the
 * print engine; only code in this assembly can create one.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Printing
{
    /// <summary>
    /// Parameter that should be passed to the print engine
    /// </summary>
    public class PrintEngineParameter
    {
        /// <summary>
        /// Leaves Expression null, so callers can tell plain values from expression-backed ones.
        /// </summary>
        internal PrintEngineParameter(string name, object parameterValue)
        {
            Name = name;
            Value = parameterValue;
            Expression = null;
        }

        internal PrintEngineParameter(string name, object parameterValue, string expression)
        {
            Name = name;
            Value = parameterValue;
            Expression = expression;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
        
        public string Expression { get; private set; }
    }
}

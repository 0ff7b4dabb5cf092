// Stand-in for NiL.JS's JSValue: wraps a Jint value; ToString gives the script's own string conversion.
using Jint.Runtime;

namespace NiL.JS.Core
{
    public class JSValue
    {
        private readonly Jint.Native.JsValue _value;

        internal JSValue(Jint.Native.JsValue value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return TypeConverter.ToString(_value);
        }
    }
}

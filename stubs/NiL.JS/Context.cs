// Stand-in for NiL.JS's Context: one Jint engine holds the context's global scope.
using Jint;

namespace NiL.JS.Core
{
    public class Context
    {
        private readonly Engine _engine = new Engine();

        public Context()
        {
        }

        public JSValue Eval(string code, bool suppressScopeCreation)
        {
            return new JSValue(_engine.Evaluate(code));
        }

        public JSValue GetVariable(string name)
        {
            return new JSValue(_engine.GetValue(name));
        }
    }
}

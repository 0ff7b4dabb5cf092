/*
 * Runs a JavaScript snippet through NiL.JS as a function body and returns the value that function
 * returns.
 */
using NiL.JS.Core;
using NiL.JS.Extensions;
using NiL.JS.BaseLibrary;

namespace Ixritec.JavaScriptInterpreter {
    public class JavaScriptInterpreter {
        public JavaScriptInterpreter() {

        }

        public JSValue Execute(string script) {
            var context = new Context();

            // Wrapping the script in a function lets it use return; a script without one leaves
            // result undefined.
            context.Eval("function evaluate() { " + script + " }; var result = evaluate();", false);

            return context.GetVariable("result");
        }
    }
}

/*
 * Report function that runs its first argument as script text, using a new interpreter for each
 * call, and returns the string form of the result.
 */
using FlexCel.Report;
using Ixritec.JavaScriptInterpreter;
using DalleZo.AndroidServices.Core;

namespace IntermecPrintingApp.Flexcel
{
    class FlexcelExecuteJavaScriptUserFunction : TFlexCelUserFunction
    {
        private readonly AndroidLogger _logger;
        internal FlexcelExecuteJavaScriptUserFunction(AndroidLogger logger)
        {
            _logger = logger;
        }

        public override object Evaluate(object[] parameters)
        {
            // The first argument and the script's result must both be non-null, or ToString
            // throws.
            string script = parameters[0].ToString();
            return this.ExecuteJavascript(script);
        }

        private string ExecuteJavascript(string script)
        {
            JavaScriptInterpreter js = new JavaScriptInterpreter();
            return js.Execute(script).ToString();
        }
    }
}

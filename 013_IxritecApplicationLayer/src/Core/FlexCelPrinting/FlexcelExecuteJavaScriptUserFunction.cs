/*
 * Implements the ExecuteJavaScript template function. It runs its first argument as a script in a
 * new interpreter on each call and returns the result as a string.
 */
using FlexCel.Report;
using Ixritec.JavaScriptInterpreter;

namespace Ixritec.ApplicationLayer.Core.FlexCelPrinting
{
    internal class FlexcelExecuteJavaScriptUserFunction : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            // A null first argument throws NullReferenceException here.
            string script = parameters[0].ToString();
            return ExecuteJavascript(script);
        }

        private string ExecuteJavascript(string script)
        {
            var jsInterpreter = new JavaScriptInterpreter.JavaScriptInterpreter();

            return jsInterpreter.Execute(script).ToString();
        }
    }
}

/*
 * Checks that JavaScriptInterpreter returns a script's return value, gives undefined when there is
 * none, and does not keep globals between Execute calls.
 */
using Xunit;

namespace Ixritec.JavaScriptInterpreter.Tests
{
    public class JavaScriptInterpreterTests
    {
        [Fact]
        public void ReturnedValueIsTheResult()
        {
            // 1234.5 / 1000 floors to 1, which picks 'one', and 1234.5 % 1 is 0.5.
            var script = "var w = ['zero','one','two','three']; var n = 1234.5; return w[Math.floor(n / 1000)] + ' thousand ' + (n % 1);";

            Assert.Equal("one thousand 0.5", new JavaScriptInterpreter().Execute(script).ToString());
        }

        [Fact]
        public void ScriptWithoutReturnGivesUndefined()
        {
            Assert.Equal("undefined", new JavaScriptInterpreter().Execute("var x = 1 + 2;").ToString());
        }

        [Fact]
        public void VariablesDoNotCarryOverToTheNextScript()
        {
            var interpreter = new JavaScriptInterpreter();
            // leaked is assigned without var, so it becomes a global, and the next script on the
            // same instance must still not see it.
            interpreter.Execute("leaked = 5; return leaked;");

            Assert.Equal("undefined", interpreter.Execute("return typeof leaked;").ToString());
        }
    }
}

/*
 * Implements the NumberToText template function. It loads the script configured under
 * "NumberToText_" plus the language and puts the number in place of @number. It then runs the
 * script and returns its text, or an empty string when no script is configured.
 */
using System;
using System.Globalization;
using FlexCel.Report;
using Ixritec.JavaScriptInterpreter;

namespace Ixritec.ApplicationLayer.Core.FlexCelPrinting
{
    internal class FlexcelTranslateNumberUserFunction : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            string language = parameters[0].ToString();
            // The invariant culture keeps a double such as 1234.5 as "1234.5" rather than a comma
            // form.
            string number = Convert.ToString(parameters[1], CultureInfo.InvariantCulture);
            return TranslateNumber(language, number);
        }


        private string TranslateNumber(string language, string number)
        {
            string retVal = string.Empty;

            GlobalApplicationConfiguration config = new GlobalApplicationConfiguration();
            var script = config.GetJavaScriptFromConfig("NumberToText_" + language);

            if (!string.IsNullOrEmpty(script))
            {
                // A number with thousands separators is put into the script in invariant form.
                if (double.TryParse(number, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
                {
                    // For example, "1,234.5" parses to 1234.5 and becomes "1234.5". Text that does
                    // not parse is inserted unchanged.
                    number = value.ToString("R", CultureInfo.InvariantCulture);
                }

                // Every occurrence of @number is replaced as plain text, before the script runs.
                script = script.Replace("@number", number);
                var jsInterpreter = new JavaScriptInterpreter.JavaScriptInterpreter();
                retVal = jsInterpreter.Execute(script).ToString();
            }

            return retVal;
        }
    }
}

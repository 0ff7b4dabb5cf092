/*
 * Report function that spells out a number in a given language by running that language's script.
 * Evaluate takes a language and a number and formats the number with the invariant culture.
 * TranslateNumber gets the script through NumberTranslatorProvider, substitutes the number and
 * runs the script. A missing script or non-numeric input is logged and then thrown.
 */
using FlexCel.Report;
using IntermecPrintingApp.Utils;
using System;
using System.Globalization;
using Ixritec.JavaScriptInterpreter;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.SQLitePrinting;

namespace IntermecPrintingApp.Flexcel
{
    class FlexcelTranslateNumberUserFunction : TFlexCelUserFunction
    {
        /// <summary>
        /// One provider per function instance, so its loaded script configuration is reused across
        /// calls.
        /// </summary>
        NumberTranslatorProvider _provider;
        readonly AndroidLogger _logger;

        internal FlexcelTranslateNumberUserFunction(SqliteDataAdapter adapter, string connectionString, string query, AndroidLogger logger)
        {
            _logger = logger;
            _provider = new NumberTranslatorProvider(adapter, connectionString, query, logger);
        }

        public override object Evaluate(object[] parameters)
        {
            string language = parameters[0].ToString();
            // The invariant culture makes 1234.5 become "1234.5" rather than "1234,5", which
            // matches the invariant parse below.
            string number = Convert.ToString(parameters[1], CultureInfo.InvariantCulture);

            return TranslateNumber(language, number);
        }

        private string TranslateNumber(string language, string number)
        {
            string script = _provider.LoadJavascriptForLanguage(language);

            if (script == null)
            {
                _logger.LogError("Error: The script is null -> the script for requested language (" + language + ") is not availabale!");
                throw new ArgumentNullException("The script for requested language (" + language + ") is not availabale in configuration!");
            }

            // AllowThousands accepts input such as "1,234.5", which parses to 1234.5.
            if (!double.TryParse(number, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
            {
                _logger.LogError("Error: The value (" + number + ") is not a number!");
                throw new ArgumentException("The value (" + number + ") is not a number!");
            }

            // Every "@number" placeholder in the script is replaced by the parsed number in invariant form.
            script = script.Replace("@number", value.ToString("R", CultureInfo.InvariantCulture));

            JavaScriptInterpreter js = new JavaScriptInterpreter();

            // The script's result must be non-null, or ToString throws.
            return js.Execute(script).ToString();
        }
    }
}

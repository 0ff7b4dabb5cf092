using System;
using FlexCel.Report;
using Ixritec.JavaScriptInterpreter;

namespace Ixritec.ApplicationLayer.Core.FlexCelPrinting
{
    internal class FlexcelTranslateNumberUserFunction : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            string language = parameters[0].ToString();
            string number = parameters[1].ToString();
            return TranslateNumber(language, number);
        }


        private string TranslateNumber(string language, string number)
        {
            string retVal = string.Empty;

            GlobalApplicationConfiguration config = new GlobalApplicationConfiguration();
            var script = config.GetJavaScriptFromConfig("NumberToText_" + language);

            if (!string.IsNullOrEmpty(script))
            {
                script = script.Replace("@number", number);
                var jsInterpreter = new JavaScriptInterpreter.JavaScriptInterpreter();
                retVal = jsInterpreter.Execute(script).ToString();
            }

            return retVal;
        }
    }
}

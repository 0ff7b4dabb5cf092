/*
 * Names the macro kinds the expression parser recognises. The static properties give the known
 * kind names, and each instance wraps one name so Is can compare another name against it.
 */
using System;

namespace Ixritec.BusinessLayer.Monitorings.MonitoringQuestionExpressionParser
{
    internal class ExpressionParserMacroType
    {
        private readonly string _macroTypeFormat;

        internal ExpressionParserMacroType(string macroTypeFormat)
        {
            _macroTypeFormat = macroTypeFormat;
        }

        internal static string LastAnswer => "LastAnswer";

        internal static string Last2Answer => "Last2Answer";

        internal static string Last3Answer => "Last3Answer";

        internal static string Product => "Product";

        internal static string ProductGenInfo => "ProductGenInfo";

        internal static string ProductAtCustomerGenInfo => "ProductAtCustomerGenInfo";

        internal static string Listing => "Listing";

        internal static string MonitoringAnswer => "MonitoringAnswer";

        internal static string Custom => "Custom";

        /// <summary>
        /// Case-insensitive, so an instance made from Product reports Is("product") as true.
        /// </summary>
        internal bool Is(string macroTypeString) => _macroTypeFormat.Equals(macroTypeString, StringComparison.OrdinalIgnoreCase);
    }
}

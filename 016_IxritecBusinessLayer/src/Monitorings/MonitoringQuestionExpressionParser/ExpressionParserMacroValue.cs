/*
 * Pairs a parsed macro's kind with its reference text, the part after the first dot; for
 * %Product.Code% these are Product and Code.
 */
namespace Ixritec.BusinessLayer.Monitorings.MonitoringQuestionExpressionParser
{
    internal class ExpressionParserMacroValue
    {
        internal ExpressionParserMacroValue(ExpressionParserMacroType type, string reference)
        {
            Type = type;
            Reference = reference;
        }

        internal ExpressionParserMacroType
            Type
        { get; private set; }

        internal string Reference
        { get; private set; }
    }
}

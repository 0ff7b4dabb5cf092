/*
 * Holds one resolved macro from an expression: its type, its reference key, a precomputed value
 * and the value source used for form answers.
 */
namespace Ixritec.BusinessLayer.Forms.FormQuestionExpressionParser
{
   internal class ExpressionParserMacroValue
   {
      internal ExpressionParserMacroValue(ExpressionParserMacroType type, string reference,object value,ExpressionParserValue expressionParserValue)
      {
         Type = type;
         Reference = reference;
         Value = value;
         ExpressionParserValue = expressionParserValue;
      }

      internal ExpressionParserMacroType Type { get; private set; }
      internal string Reference { get; private set; }
      internal object Value { get; private set; }
      internal ExpressionParserValue ExpressionParserValue { get; private set; }

      /// <summary>
      /// Customer-style macros return the value stored at construction. FormAnswer macros are
      /// looked up again on every call by Reference, so they reflect current answers, limited to
      /// questions before the given sequence number when one is passed.
      /// </summary>
      internal object GetValue(int? seqNoOfDependentQuestion)
      {
         if (!Type.Is(ExpressionParserMacroType.FormAnswer))
         {
            return Value;
         }

         return ExpressionParserValue.GetFormAnswerValue(Reference, seqNoOfDependentQuestion);
      }
   }
}

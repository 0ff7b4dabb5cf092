/*
 * Wraps the name of a macro type and compares it case-insensitively against the four fixed type
 * names exposed as static properties.
 */
namespace Ixritec.BusinessLayer.Forms.FormQuestionExpressionParser
{
   internal class ExpressionParserMacroType
   {
      private readonly string _macroTypeFormat;
      internal ExpressionParserMacroType(string macroTypeFormat)
      {
         _macroTypeFormat = macroTypeFormat;
      }

      internal static string Customer { get { return "Customer"; } }
      internal static string CustomerST { get { return "CustomerST"; } }
      internal static string CustomerGenInfo { get { return "CustomerGenInfo"; } }
      internal static string FormAnswer { get { return "FormAnswer"; } }

      public string StringValue()
      {
         return _macroTypeFormat;
      }

      /// <summary>
      /// Ordinal ignore-case comparison, so "formanswer" matches FormAnswer; a null argument
      /// returns false.
      /// </summary>
      internal bool Is(string macroTypeString)
      {
         return _macroTypeFormat.Equals(macroTypeString, System.StringComparison.OrdinalIgnoreCase);
      }
   }
}

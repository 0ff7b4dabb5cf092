/*
 * Evaluates form expressions by parsing them into SQL, running "select (expr) as result" with
 * macro values bound as parameters, and converting the single text result into text, logical or
 * numeric answers. Numeric and text results are clamped to the limits of an answer format built at
 * construction. It also reports which form questions an expression depends on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms.FormQuestionExpressionParser;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms.Repository
{
   internal class InitFunctionRepository
   {
      private readonly ExpressionParserRepository _expressionParserRepository;
      private readonly Dictionary<int, FormQuestion> _formQuestions;
      private readonly Infrastructure.AnswerFormatRepository _answerFormatRepository;

      internal InitFunctionRepository(CustomerSTData customerSTData, Dictionary<int,FormQuestion> formQuestions)
      {
         _formQuestions = formQuestions;
         _expressionParserRepository = new ExpressionParserRepository(customerSTData, formQuestions);


         // Built once with fixed arguments; its MaxStringLength, NumberOfDigits and
         // NumberOfDecimalPlaces are the limits applied below.
         _answerFormatRepository = new Infrastructure.AnswerFormatRepository(string.Empty, 1, 14, 4, 1024);
      }

      /// <summary>
      /// Parses the expression only to read its FormAnswer references, then returns every question
      /// with a matching Id; a question referenced twice is added twice.
      /// </summary>
      internal List<FormQuestion> GetDependentFormQuestions(string expression)
      {
         List<FormQuestion> dependentFormQuestions = new List<FormQuestion>();
         _expressionParserRepository.ParseExpression(expression);

         foreach (string dependentQuestionId in _expressionParserRepository.ParserParameter.GetDependentQuestionRealIds())
         {
            string id = dependentQuestionId;
            dependentFormQuestions.AddRange(_formQuestions.Values.Where(x => x.Id == id));
         }

         return dependentFormQuestions;
      }
      
      /// <summary>
      /// Passes no sequence number, so answers of all questions with answer data can be used.
      /// </summary>
      internal string EvaluateMessage(string expression)
      {
         return GetParsedExpressionResult(expression, null);
      }

      /// <summary>
      /// Results longer than MaxStringLength are cut to that length; null passes through.
      /// </summary>
      internal string EvaluateText(string expression,int questionSeqNo)
      {
         string result = GetParsedExpressionResult(expression, questionSeqNo);
         int maxStringLength = _answerFormatRepository.MaxStringLength;
         if (result != null && result.Length > maxStringLength)
         {
            result = result.Substring(0, maxStringLength);
         }
          
         return result;
      }

      /// <summary>
      /// Only a result equal to exactly 1 or 0 gives true or false; "2", non-numeric text or a
      /// failed query give null.
      /// </summary>
      internal bool? EvaluateLogical(string expression,int? questionSeqNo)
      {
         bool? result = null;
         string parsedResult = GetParsedExpressionResult(expression, questionSeqNo);
         // decimal.TryParse here uses the current culture, while EvaluateNumeric parses with the
         // invariant culture.
         if (!String.IsNullOrEmpty(parsedResult) && decimal.TryParse(parsedResult,out decimal numericParsedResult))
         {
            if (numericParsedResult == 1)
            {
               result = true;
            }

            if (numericParsedResult == 0)
            {
               result = false;
            }
         }

         return result;
      }

      /// <summary>
      /// Parses the result with the invariant culture, rounds it, and replaces values whose integer
      /// part is too long with the largest all-nines value of the allowed length.
      /// </summary>
      internal decimal? EvaluateNumeric(string expression,int questionSeqNo)
      {
         decimal? result = null;
         string parsedResultInStringValue = GetParsedExpressionResult(expression, questionSeqNo);
         if (!String.IsNullOrEmpty(parsedResultInStringValue) && decimal.TryParse(parsedResultInStringValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsedResult))
         {
            result = parsedResult;
            int maxDigits = _answerFormatRepository.NumberOfDigits;
            int decimalPlaces = _answerFormatRepository.NumberOfDecimalPlaces;

            // Rounds half away from zero; with 2 decimal places, 1.005 becomes 1.01.
            result = Math.Round(result.Value, decimalPlaces, MidpointRounding.AwayFromZero);
            // Counts the characters of the truncated integer part; with maxDigits 3, 1234.5 gives
            // "1234", length 4, so the result becomes 999. A minus sign counts toward the length.
            if (decimal.ToInt64(result.Value).ToString().Length > maxDigits)
            {
               string strValue = string.Empty;
               for (int i = 0; i < maxDigits; i++)
               {
                  strValue += "9";
               }
               result = decimal.Parse(strValue);
            }
         }

         return result;
      }

      /// <summary>
      /// ParserParameter is read from the same repository right after ParseExpression, and its
      /// macro values are resolved against seqNoToEvaluate when the SQL parameters are built.
      /// </summary>
      private string GetParsedExpressionResult(string expression,int? seqNoToEvaluate)
      {
         string resultInStringValue = null;
         string parsedExpression = _expressionParserRepository.ParseExpression(expression);
         ExpressionParserParameter parserParameter = _expressionParserRepository.ParserParameter;

         // The parsed expression is embedded as a subquery, so the whole expression must evaluate
         // to one scalar.
         string getScalarStatement = $"select ({parsedExpression}) as result";
         var parameters = parserParameter.GetSqlParameters(seqNoToEvaluate);
         try
         {
            // Any exception from the query is caught and the method returns null, so callers see a
            // failed evaluation the same way as a null result.
            resultInStringValue = DatabaseContext.Current.Database.ExecuteScalar<string>(getScalarStatement, false, parameters.ToArray());
         }
         catch (Exception)
         {
         }
          
         return resultInStringValue;
      }
   }
}

/*
 * Collects named macro values for a parsed expression and turns them into typed database
 * parameters for a query. It also lists which form questions the expression reads. Each
 * parameter's value is resolved at conversion time, so form answers are read as they stand when
 * the SQL runs.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms.FormQuestionExpressionParser
{


   internal class ExpressionParserParameter
   {
      
      private readonly Dictionary<string, ExpressionParserMacroValue> _parameters;
      internal ExpressionParserParameter()
      {
         _parameters = new Dictionary<string, ExpressionParserMacroValue>();
      }

      /// <summary>
      /// Dictionary.Add throws ArgumentException if the same parameter name is added twice.
      /// </summary>
      internal void AddParamater(string parameterName, ExpressionParserMacroValue expressionParserMacroValue)
      {
         _parameters.Add(parameterName, expressionParserMacroValue);
      }

      /// <summary>
      /// Builds one parameter per entry, in dictionary enumeration order; Keys and Values enumerate
      /// in matching order, so name and value at index i belong together.
      /// </summary>
      internal List<DbParameter> GetSqlParameters(int? seqNoOfDependentQuestion)
      {
         List<DbParameter> result = new List<DbParameter>();
         
         for (int i = 0; i < _parameters.Count; i++)
         {
            DbParameter dbParameter;
            object valueObj = _parameters.Values.ElementAt(i).GetValue(seqNoOfDependentQuestion);
            string parameterName = _parameters.Keys.ElementAt(i);

            if (valueObj != null)
            {
               // The parameter type is chosen from the runtime type of the resolved value;
               // anything not matched below is sent as text via ToString.
               if (valueObj is int)
               {
                  dbParameter = new DbIntParameter(parameterName, (int)valueObj);
               }
               else if (valueObj is decimal)
               {
                  // Decimal values are converted to double before binding.
                  dbParameter = new DbDoubleParameter(parameterName, decimal.ToDouble((decimal)valueObj));
               }
               else if (valueObj is bool)
               {
                  dbParameter = new DbBoolParamter(parameterName, (bool)valueObj);
               }
               else if (valueObj is System.DateTime)
               {
                  // Dates are bound as "yyyy-MM-dd" text, so any time of day is dropped;
                  // 2023-05-04 14:30 becomes "2023-05-04".
                  dbParameter = new DbStringParameter(parameterName, ((System.DateTime)valueObj).ToString("yyyy-MM-dd"), true);
               }
               else //string values assumed by default
               {
                  dbParameter = new DbStringParameter(parameterName, valueObj.ToString(), true);
               }
            }
            else
            {
               // A null value is still bound, as a null string parameter, so the query always gets
               // every named parameter.
               dbParameter = new DbStringParameter(parameterName, null, true);
            }

            result.Add(dbParameter); 
         }

         return result;
      }

      /// <summary>
      /// Returns the Reference of each FormAnswer macro, one per parameter, so a question used by
      /// two parameters appears twice.
      /// </summary>
      internal List<string> GetDependentQuestionRealIds()
      {
         List<string> dependentQuestionRealIds = new List<string>();

         foreach (ExpressionParserMacroValue macroValue in _parameters.Values)
         {
            if (macroValue.Type.Is(ExpressionParserMacroType.FormAnswer))
            {
               dependentQuestionRealIds.Add(macroValue.Reference);
            }
         }

         return dependentQuestionRealIds;
      }
   }
}

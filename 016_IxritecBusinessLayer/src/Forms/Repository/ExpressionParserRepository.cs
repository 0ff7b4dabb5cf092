using System;
using System.Collections.Generic;
using System.Text;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms.FormQuestionExpressionParser;

namespace Ixritec.BusinessLayer.Forms.Repository
{
	/// <summary>
	/// Repository class for parsing mathematical expression and build parameters for SQL
	/// </summary>
	internal class ExpressionParserRepository
	{
		/// <summary>
		/// Char for identifing string part in math expression
		/// </summary>
		private const char CharString = '\'';
		/// <summary>
		/// Char for identifying macro command start
		/// </summary>
		private const char CharMacroStart = '%';
		/// <summary>
		/// Char for identifying macro command end
		/// </summary>
		private const char CharMacroEnd = '%';

		#region -- Private --
		/// <summary>
		/// Parser cache for global macros
		/// </summary>
		private readonly Dictionary<string, ExpressionParserMacroValue> _globalMacroCache;
		/// <summary>
		/// Global macro value processor
		/// </summary>
		private readonly ExpressionParserValue _expressionParserValue;

		/// <summary>
		/// Parsed expression where macros are substituted with SQL parameters
		/// </summary>
		private StringBuilder _parsedExpression;
		/// <summary>
		/// Expression to be parsed
		/// </summary>
		private string _expression;
		/// <summary>
		/// Flag indicating string part in math expression begins or not
		/// </summary>
		private bool _inString;
		/// <summary>
		/// Count of parameters
		/// </summary>
		private int _parameterCount;
		#endregion

		#region -- Constructors --
		/// <summary>
		/// Constructor for settings values to local variables
		/// </summary>
		/// <param name="customerSTData">Customer service technology data</param>
		/// <param name="formQuestions">List od form questions</param>
		internal ExpressionParserRepository(CustomerSTData customerSTData, Dictionary<int, FormQuestion> formQuestions)
		{
			this._globalMacroCache = new Dictionary<string, ExpressionParserMacroValue>();
			this._expressionParserValue = new ExpressionParserValue(customerSTData, formQuestions);
		}
		#endregion

		#region -- Properties --
		/// <summary>
		/// Returns built parameter
		/// </summary>
		internal ExpressionParserParameter ParserParameter { get; set; }
		#endregion

		#region -- Internal methods --
		/// <summary>
		/// Parses mathematical expression and converts macros to parameters
		/// </summary>
		/// <param name="expression">Mathematical expression</param>
		/// <returns>Parsed expression. Macros are substituted with parameters.</returns>
		internal string ParseExpression(string expression)
		{
			// Parsing is skipped when the same expression arrives again, so the previous text and
			// ParserParameter are reused as they are. A null expression on the first call throws
			// at expression.Length.
			if ((this._expression == null) || (!this._expression.Equals(expression)))
			{
				this._parsedExpression = new StringBuilder();
				this._parameterCount = 0;

				this._expression = expression;
				this._inString = false;

				// This restarts numbering at 1 and replaces ParserParameter, so parameters from an
				// earlier expression never carry over into this one.
				this.ResetParser();

				for (int index = 0; index < expression.Length; index++)
				{
					Char ch = this._expression[index];
					// The quote is still copied to the output. Toggling the flag decides whether a
					// following macro is wrapped as text concatenation.
					if (ch == CharString)
					{
						this._inString = !this._inString;
						this._parsedExpression.Append(ch);
					}
					else if (ch == CharMacroStart)
					{
						// ParseMacro returns the index of the last consumed character, and the
						// loop increment then moves past it. For an unrecognised macro it returns
						// the closing '%', so that sign is read again as the start of the next
						// macro.
						index = this.ParseMacro(index);
					}
					else
					{
						this._parsedExpression.Append(ch);
					}
				}
			}

			return this._parsedExpression.ToString();
		}
		#endregion

		#region -- Private methods --
		/// <summary>
		/// Reset parser and clears cache
		/// </summary>
		private void ResetParser()
		{
			this._inString = false;
			this._parameterCount = 1; // Index for SQL parameters shoud start 1 

			this.ParserParameter = new ExpressionParserParameter();
			this._parsedExpression.Clear();
		}

		/// <summary>
		/// Parses macro in expression and converts macro to valid sql parameter. If after macro next chars are numbers it adds zero to converted parameter
		/// </summary>
		/// <param name="macroFirstCharIndex">First %-sign index</param>
		/// <returns>Next char index</returns>
		private int ParseMacro(int macroFirstCharIndex)
		{
			bool overParse = false;
			int currIndex = macroFirstCharIndex;

			var currentString = new StringBuilder();
			char currChar = this._expression[currIndex];
			currentString.Append(currChar);

			currIndex++;
			if (currIndex < this._expression.Length)
			{
				while (!overParse)
				{
					currChar = this._expression[currIndex];
					currentString.Append(currChar);

					// Выход по окончанию строки 
					if ((currChar == CharString) && (this._inString))
					{
						this._parsedExpression.Append(currentString);
						this._inString = false;

						overParse = true;
					}
					else if (currChar == CharMacroEnd)
					{
						ExpressionParserMacroValue parserMacroValue = this.ConvertMacro(currentString.ToString());
						if (parserMacroValue == null)
						{
							// Stepping back one character leaves the closing '%' unconsumed. Only
							// the text before it is appended here, so "%a%b%" emits "%a" and then
							// scans "%b%" as a new macro.
							currIndex--;
							string nonMacroString = currentString.ToString().Substring(0, currentString.Length - 1);
							this._parsedExpression.Append(nonMacroString);
						}
						else
						{
							FormattedParameterResult formatedResult = this.CreateFormattedParameter();
							this.ParserParameter.AddParamater(formatedResult.NameParameter, parserMacroValue);

							this._parsedExpression.Append(formatedResult.FormattedParameter);
						}

						overParse = true;
					}
					else
					{
						if (currChar == CharString)
						{
							this._inString = !this._inString;
						}

						currIndex++;
						// A '%' with no matching end is copied through unchanged, for example "5 %
						// 2" stays "5 % 2".
						if (currIndex == this._expression.Length)
						{
							this._parsedExpression.Append(currentString);
							overParse = true;
						}
					}
				}
			}
			else
			{
				// A '%' as the last character is copied as is.
				this._parsedExpression.Append(currentString);
			}

			return currIndex;
		}

		/// <summary>
		/// Converts macro string to appropriate parametr/string/nonparameter string
		/// </summary>
		/// <param name="macroString">Global macro string</param>
		/// <returns>Parser macro value</returns>
		private ExpressionParserMacroValue ConvertMacro(string macroString)
		{
			// Cache keys are the macro text without '%' signs. The cache lives for the
			// repository's lifetime, so the same macro in later expressions reuses its first
			// resolved value.
			string macroValue = macroString.Replace("%", string.Empty);
			ExpressionParserMacroValue parserMacroValue = this._globalMacroCache.ContainsKey(macroValue) ? this._globalMacroCache[macroValue] : null;

			if (parserMacroValue == null)
			{
				// The split produces at most two parts, so "Customer.A.B" gives the type
				// "Customer" and the name "A.B". A macro without a '.' is never treated as a
				// macro.
				string[] splitted = macroValue.Split(new char[] { Convert.ToChar('.') }, 2);

				if (splitted.Length == 2)
				{
					string firstSplit = splitted[0];
					string secondSplit = splitted[1];
					ExpressionParserMacroType currentMacroType = null;
					object returnValue = null;
					bool isConcrete = true;
					// Form answers get no value at this point; only the customer kinds are
					// resolved now.
					if (ExpressionParserMacroType.FormAnswer.Equals(firstSplit, StringComparison.OrdinalIgnoreCase))
					{
						currentMacroType = new ExpressionParserMacroType(ExpressionParserMacroType.FormAnswer);
					}
					else if (ExpressionParserMacroType.Customer.Equals(firstSplit, StringComparison.OrdinalIgnoreCase))
					{
						returnValue = this._expressionParserValue.GetCustomerValue(secondSplit);
						currentMacroType = new ExpressionParserMacroType(ExpressionParserMacroType.Customer);
					}
					else if (ExpressionParserMacroType.CustomerST.Equals(firstSplit, StringComparison.OrdinalIgnoreCase))
					{
						returnValue = this._expressionParserValue.GetCustomerSTValue(secondSplit);
						currentMacroType = new ExpressionParserMacroType(ExpressionParserMacroType.CustomerST);
					}
					else if (ExpressionParserMacroType.CustomerGenInfo.Equals(firstSplit, StringComparison.OrdinalIgnoreCase))
					{
						returnValue = this._expressionParserValue.GetCustomerGenInfoValue(secondSplit);

						currentMacroType = new ExpressionParserMacroType(ExpressionParserMacroType.CustomerGenInfo);
					}
					else
					{
						// An unknown prefix is not cached, and the null result makes the caller
						// emit the text literally.
						isConcrete = false;
					}

					if (isConcrete)
					{
						parserMacroValue = new ExpressionParserMacroValue(currentMacroType, secondSplit, returnValue, this._expressionParserValue);
						this._globalMacroCache.Add(macroValue, parserMacroValue);
					}
				}
			}

			return parserMacroValue;
		}

		/// <summary>
		/// Creates formatted parameter name.
		/// </summary>
		/// <returns></returns>
		private FormattedParameterResult CreateFormattedParameter()
		{
			var result = new FormattedParameterResult() { FormattedParameter = string.Empty };

			// Parameter in string
			if (this._inString)
			{
				// Inside quoted text the parameter is spliced in with ||. coalesce turns a null
				// value into empty text so the whole concatenation does not become null; for
				// example 'Hi %Customer.Name%' becomes 'Hi ' || coalesce(@param1, '') || ''.
				result.FormattedParameter += "' || coalesce(";
			}

            result.NameParameter = "@param" + this._parameterCount.ToString();
            result.FormattedParameter += "@param" + this._parameterCount.ToString();

            // Parameter in string
            if (this._inString)
			{
				result.FormattedParameter += ", '') || '";
			}

			// Each occurrence gets a new number even when the macro repeats, so "%Customer.A% +
			// %Customer.A%" produces @param1 and @param2 sharing one cached value.
			this._parameterCount++;

			return result;
		}
		#endregion

		#region -- CreateFormattedParameter return result --
		/// <summary>
		/// Struct result for CreateFormattedParameter
		/// </summary>
		private struct FormattedParameterResult
		{
			/// <summary>
			/// Formatted parameter
			/// </summary>
			internal string FormattedParameter { get; set; }

			/// <summary>
			/// Name parameter
			/// </summary>
			internal string NameParameter { get; set; }
		}
		#endregion
	}
}

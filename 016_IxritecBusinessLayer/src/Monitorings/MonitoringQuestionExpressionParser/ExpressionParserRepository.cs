/*
 * Finds macros written as %Kind.Reference% in an expression. It returns a dictionary from each
 * macro's full text, both percent signs included, to its kind and reference. ParseExpression looks
 * for a starting percent sign, ParseMacro reads up to the next one, ConvertMacro splits the text
 * at the first dot, and GetMacroMonitoringQuestionExpressionParserType matches the kind. Each
 * instance keeps the result for the last expression and a cache of parsed macros. Unknown kinds,
 * text without a dot and an unclosed percent sign add no entry.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ixritec.BusinessLayer.Monitorings.MonitoringQuestionExpressionParser
{
    internal class ExpressionParserRepository
    {
        private const char CharMacroStart = '%';
        private const char CharMacroEnd = '%';

        /// <summary>
        /// Keyed by macro text without percent signs, using the default case-sensitive comparer
        /// while kinds match ignoring case, so %product.X% and %Product.X% are cached separately.
        /// Failed conversions are never cached and are retried each time.
        /// </summary>
        private readonly Dictionary<string, ExpressionParserMacroValue> _globalMacroCache;
        private string _expression;
        private Dictionary<string, ExpressionParserMacroValue> _parsedExpression;

        internal ExpressionParserRepository()
        {
             _globalMacroCache = new Dictionary<string, ExpressionParserMacroValue>();
        }

        internal Dictionary<string, ExpressionParserMacroValue> ParseExpression(string expression)
        {
            var parameters = new Dictionary<string, ExpressionParserMacroValue>();

            // Only a changed expression is rescanned. The same string returns the stored
            // dictionary itself, so a caller who changes it alters what later calls get.
            if ((_expression == null)
                || !_expression.Equals(expression))
            {
                _expression = expression;
                for (var i = 0; i < expression.Length; i++)
                {
                    if (_expression[i] == CharMacroStart)
                    {
                        // ParseMacro returns the index of the closing percent sign, so the loop's
                        // i++ resumes just after the macro.
                        i = ParseMacro(i, parameters);
                    }
                }

                _parsedExpression = parameters;
            }
            else if ((_expression != null) 
                && _expression.Equals(expression))
            {
                parameters = _parsedExpression;
            }

            return parameters;
        }

        private int ParseMacro(int macroFirstCharIndex, Dictionary<string, ExpressionParserMacroValue> parameters)
        {
            var stringEnd = false;
            var macroCharIndex = macroFirstCharIndex;
            var stringBuilder = new StringBuilder();
            var c = _expression[macroCharIndex];
            stringBuilder.Append(c);
            macroCharIndex++;
            // A percent sign as the last character skips the scan and returns the length, which
            // ends the caller's loop.
            if (macroCharIndex < _expression.Length)
            {
                while (!stringEnd)
                {
                    c = _expression[macroCharIndex];
                    stringBuilder.Append(c);
                    if (c == CharMacroEnd)
                    {
                        var parserMacroValue = ConvertMacro(stringBuilder.ToString());
                        if (parserMacroValue == null)
                        {
                            // When the text between two percent signs is not a macro, stepping
                            // back one makes the caller's i++ land on the closing percent sign,
                            // which is then tried as the start of a new macro. In "50% of
                            // %Product.Price%", "% of %" fails at index 7, so 6 is returned and
                            // parsing restarts at 7, which finds %Product.Price%.
                            macroCharIndex--;
                        }
                        else if (!parameters.ContainsKey(stringBuilder.ToString()))
                        {
                            parameters.Add(stringBuilder.ToString(), parserMacroValue);
                        }

                        stringEnd = true;
                    }
                    else
                    {
                        macroCharIndex++;
                        if (macroCharIndex == _expression.Length)
                        {
                            // With no closing percent sign the returned index equals the length,
                            // which ends the caller's loop.
                            stringEnd = true;
                        }
                    }
                }
            }

            return macroCharIndex;
        }

        private ExpressionParserMacroValue ConvertMacro(string macroString)
        {
            // Removes every percent sign; only the two delimiters can be present, since scanning
            // stops at the first closing one.
            var expressionParserMacroString = macroString.Replace(CharMacroEnd.ToString(), string.Empty);
            var parserMacroValue = _globalMacroCache.ContainsKey(expressionParserMacroString)
                ? _globalMacroCache[expressionParserMacroString]
                : null;

            if (parserMacroValue == null)
            {
                // A limit of two parts keeps any further dots in the reference: Product.A.B gives
                // kind Product and reference A.B.
                var macroSplit = expressionParserMacroString.Split(Convert.ToChar("."), 2);
                if (macroSplit.Length == 2)
                {
                    var macroType = macroSplit[0];
                    var macroReference = macroSplit[1];

                    var parserMacroType = GetMacroMonitoringQuestionExpressionParserType(macroType);

                    if (parserMacroType != null)
                    {
                        parserMacroValue = new ExpressionParserMacroValue(parserMacroType, macroReference);
                        _globalMacroCache.Add(expressionParserMacroString, parserMacroValue);
                    }
                }
            }

            return parserMacroValue;
        }

        /// <summary>
        /// Returns a new instance for each match and null for an unknown kind, which ConvertMacro
        /// treats as not a macro.
        /// </summary>
        private ExpressionParserMacroType GetMacroMonitoringQuestionExpressionParserType(string macroType)
        {
            if (ExpressionParserMacroType.LastAnswer.Equals(macroType, StringComparison.OrdinalIgnoreCase))
            {
                return new ExpressionParserMacroType(ExpressionParserMacroType.LastAnswer);
            }

            if (ExpressionParserMacroType.Last2Answer.Equals(macroType, StringComparison.OrdinalIgnoreCase))
            {
                return new ExpressionParserMacroType(ExpressionParserMacroType.Last2Answer);
            }

            if (ExpressionParserMacroType.Last3Answer.Equals(macroType, StringComparison.OrdinalIgnoreCase))
            {
                return new ExpressionParserMacroType(ExpressionParserMacroType.Last3Answer);
            }

            if (ExpressionParserMacroType.Product.Equals(macroType, StringComparison.OrdinalIgnoreCase))
            {
                return new ExpressionParserMacroType(ExpressionParserMacroType.Product);
            }

            if (ExpressionParserMacroType.ProductGenInfo.Equals(macroType, StringComparison.OrdinalIgnoreCase))
            {
                return new ExpressionParserMacroType(ExpressionParserMacroType.ProductGenInfo);
            }

            if (ExpressionParserMacroType.ProductAtCustomerGenInfo.Equals(macroType, StringComparison.OrdinalIgnoreCase))
            {
                return new ExpressionParserMacroType(ExpressionParserMacroType.ProductAtCustomerGenInfo);
            }

            if (ExpressionParserMacroType.Listing.Equals(macroType, StringComparison.OrdinalIgnoreCase))
            {
                return new ExpressionParserMacroType(ExpressionParserMacroType.Listing);
            }
            
            if (ExpressionParserMacroType.MonitoringAnswer.Equals(macroType, StringComparison.OrdinalIgnoreCase))
            {
                return new ExpressionParserMacroType(ExpressionParserMacroType.MonitoringAnswer);
            }

            if (ExpressionParserMacroType.Custom.Equals(macroType, StringComparison.OrdinalIgnoreCase))
            {
                return new ExpressionParserMacroType(ExpressionParserMacroType.Custom);
            }

            return null;
        }
    }
}

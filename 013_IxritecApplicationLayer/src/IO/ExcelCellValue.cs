/*
 * Wraps one raw spreadsheet cell value and reads it as a string, integer or double, or reports
 * which of these kinds it holds. Plain values are returned directly when they already have the
 * requested type. Formula cells are read through their result text, which is checked and then
 * parsed by the delegates each Evaluate method passes to Read. The cell kind is worked out lazily
 * from the same raw value.
 */
using FlexCel.Core;
using System;

namespace Ixritec.ApplicationLayer.IO
{
    public class ExcelCellValue : IExcelCellValue
    {
        /// <summary>
        /// Computed at most once, on first access to Type, which is consistent because RawValue is
        /// only assigned in the constructor.
        /// </summary>
        private readonly Lazy<ExcelCellType> _type;

        public ExcelCellValue(object rawValue)
        {
            RawValue = rawValue;
            _type = new Lazy<ExcelCellType>(GetCellType);
        }

        internal object RawValue { get; private set; }

        public ExcelCellType Type
        {
            get { return _type.Value; }
        }

        /// <summary>
        /// Any non-empty formula result text is accepted unchanged, but a plain non-string value
        /// such as a number is not converted and makes Read throw.
        /// </summary>
        public string EvaluateAsString()
        {
            return Read(
                doesFormulaContainValueOfCorrectType: (x) => true,
                convertFormulaResultToCorrectType: (x) => x
            );
        }

        /// <summary>
        /// T is int?, so a boxed int raw value passes the `is T` check and is returned directly,
        /// while formula text is accepted only if int.TryParse succeeds.
        /// </summary>
        public int? EvaluateAsInteger()
        {
            return Read(
                doesFormulaContainValueOfCorrectType: (x) => (int.TryParse(x, out int w)),
                convertFormulaResultToCorrectType: (x) => (int?)int.Parse(x)
            );
        }

        /// <summary>
        /// Same pattern as EvaluateAsInteger with double parsing, so formula text "12.5" yields
        /// 12.5 and "abc" throws ReadCellValueException.
        /// </summary>
        public double? EvaluateAsDouble()
        {
            return Read(
                doesFormulaContainValueOfCorrectType: (x) => (double.TryParse(x, out double w)),
                convertFormulaResultToCorrectType: (x) => (double?)double.Parse(x)
            );
        }

        /// <summary>
        /// A null raw value, or a formula whose result text is null or empty, returns default(T),
        /// which is null for all three callers; the parse delegate runs only after the check
        /// delegate has accepted the text.
        /// </summary>
        private T Read<T>(Func<string, bool> doesFormulaContainValueOfCorrectType, Func<string, T> convertFormulaResultToCorrectType)
        {
            T value = default;
            if (RawValue != null)
            {
                if (RawValue is T)
                {
                    value = (T)RawValue;
                }
                else if (RawValue is TFormula formula)
                {
                    // Formula errors are reported before the result is treated as text, because an
                    // error value is not a string.
                    if (formula.Result is TFlxFormulaErrorValue resultAsErrorValue)
                    {
                        throw new ReadCellValueException($"Cell contains formula error ({resultAsErrorValue}).");
                    }

                    var formulaValue = (string)formula.Result;
                    if (!string.IsNullOrEmpty(formulaValue))
                    {
                        if (doesFormulaContainValueOfCorrectType.Invoke(formulaValue))
                        {
                            value = convertFormulaResultToCorrectType.Invoke(formulaValue);
                        }
                        else
                        {
                            // The message uses the CLR type name, so for int? and double? it shows
                            // the generic type name rather than the underlying type.
                            throw new ReadCellValueException($"Cell does not contain {typeof(T).Name}.");
                        }
                    }
                }
                else
                {
                    throw new ReadCellValueException($"Cell does not contain {typeof(T).Name}.");
                }
            }

            return value;
        }

        /// <summary>
        /// Mirrors Read's handling of raw values and classifies formula results by parsing their
        /// text, with the double test tried first: "12.5" gives Double, "abc" gives String, and an
        /// error result gives Unsupported.
        /// </summary>
        private ExcelCellType GetCellType()
        {
            ExcelCellType type = ExcelCellType.Empty;
            if (RawValue != null)
            {
                if (RawValue is string)
                {
                    type = ExcelCellType.String;
                }
                else if (RawValue is int?)
                {
                    type = ExcelCellType.Integer;
                }
                else if (RawValue is double?)
                {
                    type = ExcelCellType.Double;
                }
                else if (RawValue is TFormula formula)
                {
                    if (!(formula.Result is TFlxFormulaErrorValue))
                    {
                        var formulaValue = (string)formula.Result;
                        if (double.TryParse((string)formula.Result, out double resultAsDouble))
                        {
                            type = ExcelCellType.Double;
                        }
                        else if (int.TryParse(formulaValue, out int resultAsInt))
                        {
                            type = ExcelCellType.Integer;
                        }
                        else
                        {
                            type = ExcelCellType.String;
                        }
                    }
                    else
                    {
                        type = ExcelCellType.Unsupported;
                    }
                }
                else
                {
                    type = ExcelCellType.Unsupported;
                }
            }

            return type;
        }
    }
}

// Stand-in for FlexCel.Core's cell value types, conversions and unit helpers.
using System;
using System.Text.RegularExpressions;

namespace FlexCel.Core
{
    public enum TCellType
    {
        Unknown,
        Empty,
        Number,
        Text,
        Bool,
        Error,
        Formula
    }

    public enum TFlxFormulaErrorValue
    {
        ErrNull,
        ErrDiv0,
        ErrValue,
        ErrRef,
        ErrName,
        ErrNum,
        ErrNA
    }

    public class TFormula
    {
        public TFormula(string text, object result)
        {
            Text = text;
            Result = result;
        }

        public string Text { get; }
        public object Result { get; }

        public override string ToString()
        {
            return Text;
        }
    }

    public static class TExcelTypes
    {
        public static TCellType ObjectToCellType(object value)
        {
            switch (value)
            {
                case null:
                    return TCellType.Empty;
                case string s:
                    return s.Length == 0 ? TCellType.Empty : TCellType.Text;
                case double _:
                case int _:
                case DateTime _:
                    return TCellType.Number;
                case bool _:
                    return TCellType.Bool;
                case TFlxFormulaErrorValue _:
                    return TCellType.Error;
                case TFormula _:
                    return TCellType.Formula;
            }
            return TCellType.Unknown;
        }
    }

    public class FlexCelException : Exception
    {
        public FlexCelException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public static class FlxConsts
    {
        /// <summary>Twips per pixel at 96 dpi: row heights are in twips.</summary>
        public const float RowMult = 15f;
    }

    public static class ExcelMetrics
    {
        /// <summary>Column width units (1/256 of a character) per pixel, for a 7-pixel default character.</summary>
        public static double ColMult(ExcelFile workbook)
        {
            // This stub returns a fixed value and ignores the workbook. FlexCel derives the
            // multiplier from the workbook's default font, so widths here match FlexCel only when
            // the default character is 7 pixels wide.
            return 256.0 / 7.0;
        }

        public static double ColMultDisplay(ExcelFile workbook)
        {
            // Paper widths are in 1/100 inch, so display widths are pixels at 96 dpi scaled to them.
            return ColMult(workbook) * 96.0 / 100.0;
        }
    }

    public static class FlxDateTime
    {
        public static DateTime FromOADate(double value, bool dates1904)
        {
            return DateTime.FromOADate(dates1904 ? value + 1462 : value);
        }

        public static double ToOADate(DateTime value, bool dates1904)
        {
            return value.ToOADate() - (dates1904 ? 1462 : 0);
        }
    }

    public static class TFlxNumberFormat
    {
        // Quoted text, escaped characters, colours/locales in brackets (elapsed [h] [m] [s] stay) are not format tokens.
        private static readonly Regex Literals = new Regex(@"""[^""]*""|\\.|_.|\*.|\[(?![hms]+\])[^\]]*\]", RegexOptions.IgnoreCase);

        private static string Tokens(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }
            return Literals.Replace(format.Split(';')[0], string.Empty).ToLowerInvariant();
        }

        public static bool HasDate(string format)
        {
            var t = Tokens(format);
            return t != "general" && Regex.IsMatch(t, "[ydmhs]|am/pm|a/p");
        }

        public static bool HasTime(string format)
        {
            return Regex.IsMatch(Tokens(format), "[hs]|am/pm|a/p");
        }
    }
}

/*
 * Adapts FlexCel's number-format and date helpers to the engine's IDateProvider. Format strings
 * are checked for date or time parts, and dates convert to and from OLE Automation serial numbers.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using FlexCel.Core;
using System;

namespace IntermecPrintingApp.Flexcel
{
    public class FlexcelDateProvider : IDateProvider
    {
        public bool IsDate(string cellFormat)
        {
            return TFlxNumberFormat.HasDate(cellFormat);
        }

        public DateTime FromOADate(double number)
        {
            // False selects the 1900 date system rather than 1904, in both directions.
            return FlxDateTime.FromOADate(number, false);
        }

        public double ToOADate(DateTime dateTime)
        {
            return FlxDateTime.ToOADate(dateTime, false);
        }

        public bool HasTime(string format)
        {
            return TFlxNumberFormat.HasTime(format);
        }
    }
}

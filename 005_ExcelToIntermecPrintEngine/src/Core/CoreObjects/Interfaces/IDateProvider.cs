/*
 * Detects date and time number formats and converts between DateTime and OLE Automation dates.
 */
using System;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface IDateProvider
    {
        bool IsDate(string format);
        DateTime FromOADate(double number);
        double ToOADate(DateTime dateTime);
        bool HasTime(string format);
    }
}

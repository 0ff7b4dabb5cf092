/*
 * An Excel cell's type plus readers for its value as a string, a nullable integer or a nullable
 * double.
 */
using System;

namespace Ixritec.ApplicationLayer.IO
{
    public interface IExcelCellValue
    {
        ExcelCellType Type { get; }

        String EvaluateAsString();

        Int32? EvaluateAsInteger();

        Double? EvaluateAsDouble();
    }
}

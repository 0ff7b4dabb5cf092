/*
 * Turns a sequence of image-processing Line objects into a byte stream.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.ImageProcessing;
using System.Collections.Generic;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface ILinesParseStrategy
    {
        IEnumerable<byte> ParseLines(IEnumerable<Line> lines);
    }
}

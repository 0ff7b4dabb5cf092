/*
 * Encodes bitmap lines as printer graphics data. Every non-empty line becomes an ASCII G followed
 * by that line's bytes, and empty lines are dropped entirely, so they leave no vertical space.
 */
namespace ExcelToIntermecPrintEngine.Intermec.ImageProcessing
{
    using System.Collections.Generic;
    using System.Linq;
    using Core.CoreObjects.ImageProcessing;
    using Core.CoreObjects.Interfaces;
    using Portable.Text;

    public class ImageLinesDefaultParser : ILinesParseStrategy
    {
        public IEnumerable<byte> ParseLines(IEnumerable<Line> lines)
        {
            var result = new List<byte>();

            foreach (var line in lines.Where(x => !x.IsEmpty))
            {
                result.AddRange(Encoding.ASCII.GetBytes("G"));
                result.AddRange(line.ToBytes());
            }

            return result;
        }
    }
}

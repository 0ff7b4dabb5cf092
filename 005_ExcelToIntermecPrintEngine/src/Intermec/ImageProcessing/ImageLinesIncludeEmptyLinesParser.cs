/*
 * Encodes bitmap lines like the default strategy but keeps the gaps left by blank lines, tracking
 * the previous line and a running count of consecutive blank lines.
 */
namespace ExcelToIntermecPrintEngine.Intermec.ImageProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.CoreObjects.ImageProcessing;
    using Core.CoreObjects.Interfaces;
    using Portable.Text;

    public class ImageLinesIncludeEmptyLinesParser : ILinesParseStrategy
    {
        /// <summary>
        /// Keeps blank lines by counting runs of them: a run before a drawn line goes out as an A
        /// advance command carrying the count.
        /// </summary>
        public IEnumerable<byte> ParseLines(IEnumerable<Line> lines)
        {
            var result = new List<byte>();

            Line previous = null;
            var count = 0;

            foreach (var line in lines)
            {
                if (previous != null)
                {
                    // A blank line after a drawn line starts a new run at 1; each further blank
                    // line extends the run.
                    if (line.IsEmpty && !previous.IsEmpty)
                    {
                        count = 1;
                    }
                    else if (line.IsEmpty && previous.IsEmpty)
                    {
                        count++;
                    }
                    else
                    {
                        // Example: drawn, blank, blank, drawn emits G plus the line, A with byte
                        // 2, then G plus the line. A run longer than 255 makes Convert.ToByte
                        // throw OverflowException.
                        if (count > 0)
                        {
                            result.AddRange(Encoding.ASCII.GetBytes("A")); // Advance paper vertically
                            result.Add(Convert.ToByte(count));
                        }

                        result.AddRange(Encoding.ASCII.GetBytes("G"));
                        result.AddRange(line.ToBytes());
                        count = 0;
                    }
                }
                else
                {
                    // On the first line, a blank one starts the count, so leading blanks are
                    // emitted as an advance before the first drawn line.
                    if (line.IsEmpty)
                    {
                        count++;
                    }
                    else
                    {
                        result.AddRange(Encoding.ASCII.GetBytes("G"));
                        result.AddRange(line.ToBytes());
                        count = 0;
                    }
                }

                previous = line;
            }

            // A blank run at the end is never emitted, because the advance is written only when a
            // drawn line follows it.
            return result.ToArray();
        }
    }
}

/*
 * Lays cell text out for fixed-width printing. SplitToChunks breaks text into lines of at most
 * maxChunkSize characters at spaces and line breaks, cutting words that are too long. The Align
 * methods then pad a line with spaces to a column width.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ExcelToIntermecPrintEngine.Core.Extensions
{
    public static class StringExtensions
    {
        private const char EmptyCellChar = ' ';

        private const string CarriageReturnLineFeedString = "\r\n";
        private const char CarriageReturnChar = '\r';
        private const char LineFeedChar = '\n';

        public static IEnumerable<string> SplitToChunks(this string str, int maxChunkSize)
        {
            // The text is split on CRLF first, then on lone CR and LF, so each kind of break
            // starts a new row; blank source lines survive as empty chunks.
            var rows = str.Split(new string[] { CarriageReturnLineFeedString }, System.StringSplitOptions.None)
                .SelectMany(row => row.Split(new[] { CarriageReturnChar }))
                .SelectMany(row => row.Split(new[] { LineFeedChar })).ToList();

            foreach (var row in rows)
            {
                var words = row.Split(' ');
                var line = new StringBuilder();

                foreach (var word in words)
                {
                    // The line length includes the trailing space already appended. With a limit
                    // of 10, "hello" makes the line "hello " (6), and "world" then needs 5+6=11,
                    // so it starts a new chunk.
                    if (word.Length + line.Length <= maxChunkSize)
                    {
                        line.Append(word + " ");
                    }
                    else
                    {
                        if (line.Length > 0)
                        {
                            yield return line.ToString().Trim();
                            line.Clear();
                        }

                        var overflow = word;
                        // A word longer than the limit is cut into full-width pieces, and its
                        // remainder starts the next line; maxChunkSize must be at least 1 for this
                        // loop to end.
                        while (overflow.Length > maxChunkSize)
                        {
                            yield return overflow.Substring(0, maxChunkSize);
                            overflow = overflow.Substring(maxChunkSize);
                        }
                        line.Append(overflow + " ");
                    }
                }

                // Every row yields its last line, even an empty one, and trimming drops the
                // trailing space.
                yield return line.ToString().Trim();
            }
        }

        public static string AlignCenter(this string str, int length)
        {
            // An odd leftover goes to the right, so text of length 3 in width 8 gets 2 spaces on
            // the left and 3 on the right. Text already longer than length comes back unchanged.
            int addCount = (length - str.Length) / 2;
            int addRemain = (length - str.Length) % 2;

            var s = str.PadLeft(str.Length + addCount, EmptyCellChar);
            return s.PadRight(s.Length + addCount + addRemain, EmptyCellChar);
        }

        public static string AlignRight(this string str, int length)
        {
            // When length is less than the text's length, PadLeft returns the text unchanged.
            int addCount = length - str.Length;
            return str.PadLeft(str.Length + addCount, EmptyCellChar);
        }

        public static string AlignLeft(this string str, int length)
        {
            int addCount = length - str.Length;
            return str.PadRight(str.Length + addCount, EmptyCellChar);
        }
    }
}

/*
 * Holds one row of image bytes in run-length form. The constructor compresses the bytes with Rle
 * and marks the row empty when every run's byte is zero. ToBytes flattens the runs back into byte,
 * count pairs.
 */
using System.Collections.Generic;
using System.Linq;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.ImageProcessing
{
    public class Line
    {
        public Line(byte[] line)
        {
            Pairs = Rle.Compress(line);
            // An empty input yields no runs, and All over no runs is true, so it also counts as
            // empty.
            IsEmpty = Pairs.All(x => x.Byte == 0);
        }

        public IEnumerable<BytePair> Pairs { get; }

        public bool IsEmpty { get; }

        public override string ToString()
        {
            return string.Join(",", Pairs.Select(x => x.ToString()));
        }

        public IEnumerable<byte> ToBytes()
        {
            var final = new List<byte>();

            foreach (var pair in Pairs)
            {
                final.Add(pair.Byte);

                if (pair.Count.HasValue)
                {
                    final.Add(pair.Count.Value);
                }
            }

            return final;
        }
    }
}

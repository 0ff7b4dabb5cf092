/*
 * Encodes bytes as runs of equal values; for example, {0,0,5} becomes (0,2),(5,1), and an empty
 * array gives no runs.
 */
using System;
using System.Collections.Generic;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.ImageProcessing
{
    public static class Rle
    {
        public static IEnumerable<BytePair> Compress(byte[] str)
        {
            var lines = new List<BytePair>();

            for (int i = 1, size = 1; i <= str.Length; i++)
            {
                if (i == str.Length || str[i] != str[i - 1])
                {
                    // A run longer than 255 makes Convert.ToByte throw OverflowException.
                    lines.Add(new BytePair(str[i - 1], Convert.ToByte(size)));
                    size = 0;
                }

                size++;
            }

            return lines;
        }
    }
}

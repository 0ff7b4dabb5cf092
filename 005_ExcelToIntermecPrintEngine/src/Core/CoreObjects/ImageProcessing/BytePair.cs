/*
 * One run of run-length encoding: a byte value and how many times it repeats. When Count is null,
 * Line.ToBytes writes the byte alone.
 */
using System;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.ImageProcessing
{
    public class BytePair
    {
        public BytePair(byte @byte, byte? count)
        {
            Byte = @byte;
            Count = count;
        }

        public byte Byte { get; }

        public byte? Count { get; }

        public override string ToString()
        {
            return string.Format("{0}-{1}", Byte, Count);
        }
    }
}

/*
 * Turns a read callback into a lazy sequence of byte chunks and reports progress at a throttled
 * rate. Copy sizes the buffer and the reporting interval from the source length. It reads until
 * the callback returns zero or Cancel sets the shared flag. The flag and the report counter are
 * instance fields, so an instance follows one copy at a time.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.SalesFolderService.Client.Core.ContentCopying
{
    public class ContentCopier : IContentCopier
    {
        long progressChangedCount;
        bool isCancelled;

        /// <summary>
        /// This is an iterator, so nothing here runs until the caller starts enumerating, not even
        /// the flag reset or the initial (0, length) report.
        /// </summary>
        public IEnumerable<byte[]> Copy(Func<byte[], int> read, long sourceLength, Action<long, long> invokeProgressOfCopy)
        {
            isCancelled = false;

            var bufferLength = CalculateBufferLength(sourceLength);
            var countWithoutInvoke = CalculateCountWithoutInvoke(sourceLength);
            var buffer = new byte[bufferLength];
            progressChangedCount = 0;
            var readTotal = (long)0;

            invokeProgressOfCopy.Invoke(0, sourceLength);

            while (!isCancelled && SourceContentData(read, buffer, out var count))
            {
                // The next read reuses the buffer, so each yielded chunk gets its own copy.
                var data = new byte[count];
                Array.Copy(buffer, 0, data, 0, count);

                readTotal += count;

                if (HasInvokeEvent(readTotal, countWithoutInvoke, bufferLength) || CopyFinished(sourceLength, readTotal))
                {
                    invokeProgressOfCopy.Invoke(readTotal, sourceLength);
                }

                yield return data;
            }
        }

        public void Cancel()
        {
            isCancelled = true;
        }

        static int CalculateBufferLength(long sourceLength)
        {
            int bufferLength;
            // Example: 5,000,000 bytes lies between 1,024,000 and 10,240,000, so the else branch
            // gives a 50,000-byte buffer, which is about a hundred reads.
            if (sourceLength <= ContentCopierConstants.MinBufferSize * ContentCopierConstants.MinCountInvoke)
            {
                bufferLength = ContentCopierConstants.MinBufferSize;
            }
            else if (sourceLength >= ContentCopierConstants.MaxBufferSize * ContentCopierConstants.MinCountInvoke)
            {
                bufferLength = ContentCopierConstants.MaxBufferSize;
            }
            else
            {
                bufferLength = (int)(sourceLength / ContentCopierConstants.MinCountInvoke);
            }

            return bufferLength;
        }
        
        static int CalculateCountWithoutInvoke(long sourceLength)
        {
            var countWithoutInvoke = 0;
            if (HasOmitteInvoke(sourceLength))
            {
                countWithoutInvoke = ContentCopierConstants.CountWithoutInvoke;
            }

            return countWithoutInvoke;
        }

        static bool HasOmitteInvoke(long sourceLength)
        {
            // This is true from 30,720,000 bytes (102,400 × 100 × 3). From there on, only every
            // third full buffer triggers a report.
            return sourceLength >= ContentCopierConstants.MaxBufferSize * ContentCopierConstants.MinCountInvoke * (ContentCopierConstants.CountWithoutInvoke + 1);
        }

        static bool SourceContentData(Func<byte[], int> read, byte[] buffer, out int count)
        {
            return (count = read.Invoke(buffer)) > 0;
        }

        bool HasInvokeEvent(long readTotal, int countWithoutInvoke, int bufferLength)
        {
            var result = false;

            // With a 50,000-byte buffer and no skipping, readTotal/50,000 climbs by one per full
            // read, so each chunk reports. The counter advances one step per report.
            if (readTotal / (bufferLength * (countWithoutInvoke + 1)) != progressChangedCount)
            {
                result = true;
                progressChangedCount++;
            }

            return result;
        }

        static bool CopyFinished(long sourceLength, long readTotal)
        {
            return readTotal == sourceLength;
        }
    }
}

/*
 * Event data for transfer progress: the file name, the bytes processed so far, and the total
 * length the copy was started with.
 */
using System;

namespace Ixritec.SalesFolderService.Client.Core
{
    public class SalesFolderProgressChangedEventArgs: EventArgs
    {
        public SalesFolderProgressChangedEventArgs(string fileName, long processedLength, long totalLength)
        {
            FileName = fileName;
            ProcessedLength = processedLength;
            TotalLength = totalLength;
        }

        public string FileName { get; set; }
        public long ProcessedLength { get; set; }
        public long TotalLength { get; set; }
    }
}

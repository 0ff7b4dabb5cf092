/*
 * Byte sizes of 10 KiB and 100 KiB bound the copy buffer, and the counts shape progress reporting.
 */
namespace Ixritec.SalesFolderService.Client.Core.ContentCopying
{
    public class ContentCopierConstants
    {
        public const int MinBufferSize = 10 * 1024;
        public const int MaxBufferSize = 100 * 1024;
        public const int MinCountInvoke = 100;
        public const int CountWithoutInvoke = 2;
    }
}

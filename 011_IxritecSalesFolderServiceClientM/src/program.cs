/*
 * Holds a shared constant for the client.
 */
namespace Ixritec.SalesFolderService.Client.MonoAndroid {
    public class Constants{
        /// <summary>
        /// Negative value -1 means a file id is undefined.
        /// </summary>
        public const int UndefinedFileId = -1;
    }
}

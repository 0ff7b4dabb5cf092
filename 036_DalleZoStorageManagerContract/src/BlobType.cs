/*
 * Kinds of stored object, each pinned to an explicit numeric value.
 */
namespace DalleZo.StorageManager.Contract
{
    public enum BlobType
    {
        Blob = 0,
        Dir = 1,
        InterfaceArtefacts = 2,
        SalesFolder = 3,
        IssueReports = 4,
        Synchronization = 5,
        Ocr = 6
    }
}

/*
 * Sync return code details with explicit values 0 to 15; EmptyDetails is 0 and the default.
 */
namespace Ixritec.ApplicationLayer.Core.Sync
{
    public enum ReturnCodeDetails
    {
        EmptyDetails = 0,
        /// <summary>
        /// The number in a name is not the enum value: ErrorDetails4000 is 1, so casting 4000 gives
        /// an unnamed value.
        /// </summary>
        ErrorDetails4000 = 1,
        ErrorDetails4001 = 2,
        ErrorDetails4002 = 3,
        ErrorDetails4003 = 4,
        ErrorDetails4004 = 5,
        ErrorDetails4005 = 6,
        ErrorDetails4006 = 7,
        ErrorDetails4007 = 8,
        ErrorDetails4008 = 9,
        ErrorDetailsNotCompatibleVersion = 10,
        ErrorDetailsDownloadData = 11,
        ErrorDetailsUploadData = 12,
        ErrorDetailsNoInternetConnection = 13,
        ErrorDetailsServerError = 14,
        ErrorDetailsUnknown = 15
    }
}

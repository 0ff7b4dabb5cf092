/*
 * Outcomes of a call to the activity service, including cancellation.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum RequestActivityServiceResultType
    {
        Successful,
        Unauthorized,
        ActivityServiceError,
        InternetNotAvailable,
        TaskCanceled,
    }
}

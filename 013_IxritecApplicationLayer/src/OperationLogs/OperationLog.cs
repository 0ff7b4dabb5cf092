/*
 * Builds business-layer operation log records. Each record is given the session's current user,
 * trip, customer activity and application type before the work is handed to
 * OperationLog.CreateNewLog.
 */
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    internal class OperationLog : IOperationLog
    {
        internal OperationLog()
        {
        }

        public BusinessLayer.OperationLogs.OperationLog Log(OperationCode operationCode, long? refInternalId, int? definitionRefInternalId, BusinessLayer.OperationLogs.OperationLog startOperationLog, string note = null)
        {
            // Trip and activity ids stay null when no trip or customer activity is current, so the
            // entry is still created without them.
            int? tripInternalId = null;
            if (ApplicationSessionContext.Instance.CurrentTrip != null)
            {
                tripInternalId = ApplicationSessionContext.Instance.CurrentTrip.BlTrip.TripInternalId;
            }

            int? activityInternalId = null;
            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                activityInternalId = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl.ActivityInternalId;
            }

            var applicationType = PlatformTypeToApplicationTypeConverter.Convert(ApplicationSessionContext.Instance.PlatformType);

            // Expects a current user to be set, since its BlUser is read without a null check;
            // startOperationLog and note pass through unchanged.
            return BusinessLayer.OperationLogs.OperationLog.CreateNewLog(operationCode, refInternalId,
                ApplicationSessionContext.Instance.CurrentUser.BlUser, tripInternalId, definitionRefInternalId, startOperationLog, applicationType,
                activityInternalId, note);
        }
    }
}

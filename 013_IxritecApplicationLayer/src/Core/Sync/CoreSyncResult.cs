/*
 * Wraps a sync client result into a value object. It copies the return code and session id, and
 * turns the failure information into one ReturnCodeDetails value. ConvertStringToReturnCodeDetails
 * picks that value by checking a network exception first, then the numeric return code, then the
 * detail string. A second constructor builds a result from a bare return code, with empty details
 * and no session id.
 */
using System;
using Ixritec.Sync.Client.Core;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    /// <summary>
    /// A value object wrapper for <see cref="SyncResult"/>
    /// </summary>
    public class CoreSyncResult
    {
        internal CoreSyncResult(SyncResult syncResult)
        {
            ReturnCode = syncResult.ReturnCode;
            ReturnCodeDetails = ConvertStringToReturnCodeDetails(syncResult);
            SessionId = syncResult.SessionId;
        }

        /// <summary>
        /// Used where only a code is known, so SessionId stays null and ReturnCodeDetails is
        /// EmptyDetails.
        /// </summary>
        internal CoreSyncResult(int returnCode)
        {
            ReturnCode = returnCode;
            ReturnCodeDetails = ReturnCodeDetails.EmptyDetails;
        }

        /// <summary>
        /// Last successful GetSession returned SessionID. Null if GetSession did not succeed.
        /// </summary>
        public Guid? SessionId { get; internal set; }

        /// <summary>
        /// The return code defined for all possible cases.
        /// </summary>
        public int ReturnCode { get; internal set; }

        public ReturnCodeDetails ReturnCodeDetails { get; internal set; }

        /// <summary>
        /// Checks run in priority order and the first match wins. A network exception hides any
        /// return code. Return code 200 with detail string "4001" yields ErrorDetailsUploadData,
        /// and the string is never read.
        /// </summary>
        private ReturnCodeDetails ConvertStringToReturnCodeDetails(SyncResult syncResult)
        {
            var details = ReturnCodeDetails.EmptyDetails;
            if (syncResult.NetworkCommunicationException != null)
            {
                // An HTTP status on the exception gives ErrorDetailsServerError. Without one, the
                // failure is reported as ErrorDetailsNoInternetConnection.
                if (syncResult.NetworkCommunicationException.HttpStatusCode.HasValue)
                {
                    details = ReturnCodeDetails.ErrorDetailsServerError;
                }
                else
                {
                    details = ReturnCodeDetails.ErrorDetailsNoInternetConnection;
                }
            }
            else if (syncResult.ReturnCode == 200)
            {
                details = ReturnCodeDetails.ErrorDetailsUploadData;
            }
            else if (syncResult.ReturnCode == 300)
            {
                details = ReturnCodeDetails.ErrorDetailsDownloadData;
            }
            else if (!string.IsNullOrWhiteSpace(syncResult.ReturnCodeDetails))
            {
                switch (syncResult.ReturnCodeDetails)
                {
                    // Detail strings are matched exactly as text, so "04000" or " 4000" falls to
                    // the default case and yields ErrorDetailsUnknown.
                    case "4000":
                        details = ReturnCodeDetails.ErrorDetails4000;
                        break;

                    case "4001":
                        details = ReturnCodeDetails.ErrorDetails4001;
                        break;

                    case "4002":
                        details = ReturnCodeDetails.ErrorDetails4002;
                        break;

                    case "4003":
                        details = ReturnCodeDetails.ErrorDetails4003;
                        break;

                    case "4004":
                        details = ReturnCodeDetails.ErrorDetails4004;
                        break;

                    case "4005":
                        details = ReturnCodeDetails.ErrorDetails4005;
                        break;

                    case "4006":
                        details = ReturnCodeDetails.ErrorDetails4006;
                        break;

                    case "4007":
                        details = ReturnCodeDetails.ErrorDetails4007;
                        break;

                    case "4008":
                        details = ReturnCodeDetails.ErrorDetails4008;
                        break;

                    case "999999":
                        details = ReturnCodeDetails.ErrorDetailsNotCompatibleVersion;
                        break;

                    default:
                        details = ReturnCodeDetails.ErrorDetailsUnknown;
                        break;
                }
            }
            return details;
        }
    }
}

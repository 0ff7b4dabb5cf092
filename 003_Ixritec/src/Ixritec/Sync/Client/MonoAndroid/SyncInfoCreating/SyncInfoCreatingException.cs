/*
 * Exception carrying an integer return code and detail text, both readable but set only by the
 * constructor, and both folded into the message.
 */
using System;

namespace Ixritec.Sync.Client.MonoAndroid.SyncInfoCreating
{
    public class SyncInfoCreatingException : Exception
    {
        private int _returnCode;
        private string _returnDetails;

        public int ReturnCode
        {
            get { return _returnCode; }
            private set { _returnCode = value; }
        }

        public string ReturnDetails
        {
            get { return _returnDetails; }
            private set { _returnDetails = value; }
        }

        /// <summary>
        /// Code 5 with details "timeout" gives the message "ReturnCode: 5, Details: timeout"; null
        /// details leave nothing after "Details: ".
        /// </summary>
        public SyncInfoCreatingException(int returnCode, string returnDetails)
            : base(String.Format("ReturnCode: {0}, Details: {1}", returnCode, returnDetails))
        {
            ReturnCode = returnCode;
            ReturnDetails = returnDetails;
        }
    }
}
